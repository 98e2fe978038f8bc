<?xml version="1.0" encoding="utf-8"?>
<!-- The summary of a scene or an actor: its study, location or patient location, laterality and
     stress factors, and what the records hold of the study. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:import href="Study-Xaml.xslt" />

  <xsl:template match="/">
    <FlowDocument FontFamily="Segoe UI" FontSize="12" PagePadding="4">
      <xsl:apply-templates select="SequenceDescription" />
    </FlowDocument>
  </xsl:template>

  <xsl:template match="SequenceDescription">
    <Paragraph FontWeight="Bold"><xsl:if test="@Number &gt; 0"><xsl:value-of select="@Number" />. </xsl:if><xsl:value-of select="StoryBook" /></Paragraph>
    <xsl:if test="Location">
      <xsl:call-template name="Line"><xsl:with-param name="Label">Notfallort</xsl:with-param><xsl:with-param name="Value" select="Location" /></xsl:call-template>
    </xsl:if>
    <xsl:apply-templates select="LocationPatient" />
    <xsl:call-template name="Line"><xsl:with-param name="Label">Lateralität</xsl:with-param><xsl:with-param name="Value" select="Laterality" /></xsl:call-template>
    <xsl:call-template name="Line">
      <xsl:with-param name="Label">Belastungsfaktoren</xsl:with-param>
      <xsl:with-param name="Value"><xsl:for-each select="StressFactors/StressFactor"><xsl:if test="position() &gt; 1">, </xsl:if><xsl:value-of select="." /></xsl:for-each></xsl:with-param>
    </xsl:call-template>
    <xsl:call-template name="Emergencys" />
    <Paragraph><xsl:value-of select="Beschreibung" /></Paragraph>
  </xsl:template>

</xsl:stylesheet>
