<?xml version="1.0" encoding="utf-8"?>
<!-- The summary of a training or exercise file: its title, creator, information file and
     sequences. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:import href="Study-Xaml.xslt" />

  <xsl:template match="/">
    <FlowDocument FontFamily="Segoe UI" FontSize="14" PagePadding="48" ColumnWidth="10000">
      <xsl:apply-templates select="Fallsammlung" />
    </FlowDocument>
  </xsl:template>

  <xsl:template match="Fallsammlung">
    <xsl:call-template name="Heading"><xsl:with-param name="Text" select="@Title" /></xsl:call-template>
    <xsl:call-template name="Line"><xsl:with-param name="Label">Ersteller</xsl:with-param><xsl:with-param name="Value" select="@Creator" /></xsl:call-template>
    <xsl:call-template name="Line"><xsl:with-param name="Label">Informationsdatei</xsl:with-param><xsl:with-param name="Value" select="@InformationFileName" /></xsl:call-template>
    <xsl:apply-templates select="LocationScene" />
    <List MarkerStyle="Decimal">
      <xsl:for-each select="Scene | Actor">
        <ListItem><Paragraph><xsl:value-of select="StoryBook" /><xsl:if test="string(Location)"> (<xsl:value-of select="Location" />)</xsl:if><xsl:if test="LocationPatient"> (<xsl:value-of select="LocationPatient/@DisplayTitleAdding" />)</xsl:if></Paragraph></ListItem>
      </xsl:for-each>
    </List>
  </xsl:template>
</xsl:stylesheet>
