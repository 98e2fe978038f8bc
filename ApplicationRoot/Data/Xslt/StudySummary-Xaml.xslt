<?xml version="1.0" encoding="utf-8"?>
<!-- The summary of a study file, as the archive tabs show it. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:include href="Study-Xaml.xslt" />

  <xsl:template match="Fallbeispiel">
    <Section>
      <xsl:call-template name="Heading"><xsl:with-param name="Text" select="concat('Fallbeispiel: ', @Titel)" /></xsl:call-template>
      <Paragraph><xsl:value-of select="Beschreibung" /></Paragraph>
      <xsl:call-template name="Line"><xsl:with-param name="Label">Notfallart</xsl:with-param><xsl:with-param name="Value" select="@Notfallart | Notfallart/@Titel" /></xsl:call-template>
      <xsl:call-template name="Subheading"><xsl:with-param name="Text">Notfallorte</xsl:with-param></xsl:call-template>
      <xsl:call-template name="Items"><xsl:with-param name="Items" select="Notfallorte/Notfallort/@Titel" /></xsl:call-template>
      <xsl:call-template name="Line"><xsl:with-param name="Label">Meldung</xsl:with-param><xsl:with-param name="Value" select="Meldung" /></xsl:call-template>
    </Section>
  </xsl:template>
</xsl:stylesheet>
