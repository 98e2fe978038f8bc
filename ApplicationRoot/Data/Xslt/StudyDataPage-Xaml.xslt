<?xml version="1.0" encoding="utf-8"?>
<!-- The data page of one study or of a collection of StudyDataPage data. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:include href="Study-Xaml.xslt" />

  <xsl:template match="StudyDataPage">
    <Section BreakPageBefore="{position() &gt; 1}">
      <xsl:call-template name="Heading"><xsl:with-param name="Text" select="concat('Datenblatt: ', @Titel)" /></xsl:call-template>
      <Paragraph><xsl:value-of select="Beschreibung" /></Paragraph>
      <xsl:call-template name="Emergencys" />
      <xsl:call-template name="Subheading"><xsl:with-param name="Text">Werte</xsl:with-param></xsl:call-template>
      <xsl:call-template name="Items"><xsl:with-param name="Items" select="Datenblatt/Wert" /></xsl:call-template>
    </Section>
  </xsl:template>
</xsl:stylesheet>
