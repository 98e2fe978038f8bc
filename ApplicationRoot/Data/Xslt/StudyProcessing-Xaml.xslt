<?xml version="1.0" encoding="utf-8"?>
<!-- The processing (the measures expected of the helpers' qualification) of one study or of a
     collection of StudyScript data. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:include href="Study-Xaml.xslt" />

  <xsl:template match="StudyScript">
    <Section BreakPageBefore="{position() &gt; 1}">
      <xsl:call-template name="Heading"><xsl:with-param name="Text" select="concat('Abarbeitung: ', @Titel)" /></xsl:call-template>
      <xsl:call-template name="Line"><xsl:with-param name="Label">Qualifikation</xsl:with-param><xsl:with-param name="Value" select="@Qualifikation" /></xsl:call-template>
      <xsl:call-template name="Line"><xsl:with-param name="Label">Notfallart</xsl:with-param><xsl:with-param name="Value" select="Notfallart/@Titel" /></xsl:call-template>
      <xsl:call-template name="Items"><xsl:with-param name="Items" select="Massnahmen/Massnahme" /></xsl:call-template>
    </Section>
  </xsl:template>
</xsl:stylesheet>
