<?xml version="1.0" encoding="utf-8"?>
<!-- The call sheet (the emergency call's message) of one study or of a collection of StudyScript data. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:include href="Study-Xaml.xslt" />

  <xsl:template match="StudyScript">
    <Section BreakPageBefore="{position() &gt; 1}">
      <xsl:call-template name="Heading"><xsl:with-param name="Text" select="concat('Einsatzmeldung: ', @Titel)" /></xsl:call-template>
      <xsl:call-template name="Line"><xsl:with-param name="Label">Notfallort</xsl:with-param><xsl:with-param name="Value" select="@Notfallort" /></xsl:call-template>
      <xsl:apply-templates select="LocationPatient" />
      <xsl:call-template name="Line"><xsl:with-param name="Label">Meldung</xsl:with-param><xsl:with-param name="Value" select="Meldung" /></xsl:call-template>
    </Section>
  </xsl:template>
</xsl:stylesheet>
