<?xml version="1.0" encoding="utf-8"?>
<!-- What the study documents share: the FlowDocument around one study or a collection of
     several, each on its own page, and the heading and line of a value. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:output method="xml" indent="yes" omit-xml-declaration="yes" encoding="utf-8" />

  <xsl:template match="/">
    <FlowDocument FontFamily="Segoe UI" FontSize="14" PagePadding="48" ColumnWidth="10000">
      <xsl:apply-templates select="/*/LocationScene | //StudyScript | //StudyDataPage | /Fallbeispiel" />
    </FlowDocument>
  </xsl:template>

  <xsl:template name="Heading">
    <xsl:param name="Text" />
    <Paragraph FontSize="22" FontWeight="Bold"><xsl:value-of select="$Text" /></Paragraph>
  </xsl:template>

  <xsl:template name="Line">
    <xsl:param name="Label" />
    <xsl:param name="Value" />
    <Paragraph Margin="0,2"><Bold><xsl:value-of select="$Label" />: </Bold><xsl:value-of select="$Value" /></Paragraph>
  </xsl:template>

  <xsl:template name="Subheading">
    <xsl:param name="Text" />
    <Paragraph FontSize="16" FontWeight="Bold" Margin="0,12,0,4"><xsl:value-of select="$Text" /></Paragraph>
  </xsl:template>

  <xsl:template name="Items">
    <xsl:param name="Items" />
    <List>
      <xsl:for-each select="$Items">
        <ListItem><Paragraph><xsl:if test="@Titel"><Bold><xsl:value-of select="@Titel" />: </Bold></xsl:if><xsl:value-of select="." /></Paragraph></ListItem>
      </xsl:for-each>
    </List>
  </xsl:template>

  <xsl:template name="Emergencys">
    <xsl:for-each select="Notfallart">
      <xsl:call-template name="Line"><xsl:with-param name="Label">Notfallart</xsl:with-param><xsl:with-param name="Value" select="@Titel" /></xsl:call-template>
      <Paragraph><xsl:value-of select="Beschreibung" /></Paragraph>
      <xsl:if test="Leitsymptom">
        <xsl:call-template name="Items"><xsl:with-param name="Items" select="Leitsymptom" /></xsl:call-template>
      </xsl:if>
    </xsl:for-each>
  </xsl:template>
  <!-- The place of an exercise's patient or the exercise's location scene: its messages. -->
  <xsl:template match="LocationPatient | LocationScene">
    <xsl:call-template name="Line">
      <xsl:with-param name="Label"><xsl:choose><xsl:when test="self::LocationScene">Einsatzort <xsl:value-of select="@DisplayTitle" /></xsl:when><xsl:otherwise>Patientenort <xsl:value-of select="@DisplayTitleAdding" /></xsl:otherwise></xsl:choose></xsl:with-param>
      <xsl:with-param name="Value"><xsl:for-each select="Message"><xsl:if test="position() &gt; 1"> / </xsl:if><xsl:value-of select="." /></xsl:for-each></xsl:with-param>
    </xsl:call-template>
  </xsl:template>
</xsl:stylesheet>
