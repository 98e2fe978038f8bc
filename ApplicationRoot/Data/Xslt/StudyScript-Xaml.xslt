<?xml version="1.0" encoding="utf-8"?>
<!-- The actor's script of one study or of a collection of StudyScript data. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:include href="Study-Xaml.xslt" />

  <xsl:template match="StudyScript">
    <Section BreakPageBefore="{position() &gt; 1}">
      <xsl:call-template name="Heading"><xsl:with-param name="Text" select="concat('Drehbuch: ', @Titel)" /></xsl:call-template>
      <xsl:call-template name="Line"><xsl:with-param name="Label">Notfallort</xsl:with-param><xsl:with-param name="Value" select="@Notfallort" /></xsl:call-template>
      <xsl:call-template name="Line"><xsl:with-param name="Label">Lateralität</xsl:with-param><xsl:with-param name="Value" select="@Lateralitaet" /></xsl:call-template>
      <xsl:call-template name="Line"><xsl:with-param name="Label">Qualifikation</xsl:with-param><xsl:with-param name="Value" select="@Qualifikation" /></xsl:call-template>
      <xsl:call-template name="Subheading"><xsl:with-param name="Text">Belastungsfaktoren</xsl:with-param></xsl:call-template>
      <xsl:call-template name="Items"><xsl:with-param name="Items" select="Belastungsfaktor" /></xsl:call-template>
      <xsl:call-template name="Subheading"><xsl:with-param name="Text">Fallbeispiel</xsl:with-param></xsl:call-template>
      <Paragraph><xsl:value-of select="Beschreibung" /></Paragraph>
      <xsl:call-template name="Emergencys" />
      <xsl:apply-templates select="LocationPatient" />
      <xsl:for-each select="Notfallort">
        <Paragraph><xsl:value-of select="Beschreibung" /></Paragraph>
      </xsl:for-each>
      <xsl:call-template name="Subheading"><xsl:with-param name="Text">Anweisungen für die Mime</xsl:with-param></xsl:call-template>
      <xsl:call-template name="Items"><xsl:with-param name="Items" select="Drehbuch/Anweisung" /></xsl:call-template>
      <xsl:call-template name="Subheading"><xsl:with-param name="Text">Datenblatt</xsl:with-param></xsl:call-template>
      <xsl:call-template name="Items"><xsl:with-param name="Items" select="Datenblatt/Wert" /></xsl:call-template>
      <xsl:call-template name="Subheading"><xsl:with-param name="Text">Erwartete Maßnahmen</xsl:with-param></xsl:call-template>
      <xsl:call-template name="Items"><xsl:with-param name="Items" select="Massnahmen/Massnahme" /></xsl:call-template>
    </Section>
  </xsl:template>
</xsl:stylesheet>
