<?xml version="1.0" encoding="utf-8"?>
<!-- One page of a study's presentation, chosen by the parameter Page ("Deckblatt" first). Each
     page links to the others; the browser hands links below /Presentation/ to Study Studio. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                xmlns:p="urn:symelix:presentation" exclude-result-prefixes="p">
  <xsl:include href="Study-Xaml.xslt" />
  <xsl:param name="Page" select="'Deckblatt'" />

  <xsl:template match="StudyScript">
    <xsl:variable name="Study" select="." />
    <Section>
      <Paragraph>
        <xsl:for-each select="document('')/*/p:Pages/p:Page">
          <xsl:if test="position() &gt; 1"> | </xsl:if>
          <xsl:choose>
            <xsl:when test=". = $Page"><Bold><xsl:value-of select="." /></Bold></xsl:when>
            <xsl:otherwise><Hyperlink NavigateUri="/Presentation/StudyPresentation::{$Study/@Titel}##{.}"><xsl:value-of select="." /></Hyperlink></xsl:otherwise>
          </xsl:choose>
        </xsl:for-each>
      </Paragraph>
      <xsl:call-template name="Heading"><xsl:with-param name="Text" select="concat($Page, ': ', @Titel)" /></xsl:call-template>
      <xsl:choose>
        <xsl:when test="$Page = 'Deckblatt'">
          <Paragraph><xsl:value-of select="Beschreibung" /></Paragraph>
          <xsl:call-template name="Line"><xsl:with-param name="Label">Notfallort</xsl:with-param><xsl:with-param name="Value" select="@Notfallort" /></xsl:call-template>
        </xsl:when>
        <xsl:when test="$Page = 'Notfallart'"><xsl:call-template name="Emergencys" /></xsl:when>
        <xsl:when test="$Page = 'Meldung'"><Paragraph><xsl:value-of select="Meldung" /></Paragraph></xsl:when>
        <xsl:when test="$Page = 'Datenblatt'"><xsl:call-template name="Items"><xsl:with-param name="Items" select="Datenblatt/Wert" /></xsl:call-template></xsl:when>
        <xsl:when test="$Page = 'Maßnahmen'"><xsl:call-template name="Items"><xsl:with-param name="Items" select="Massnahmen/Massnahme" /></xsl:call-template></xsl:when>
      </xsl:choose>
    </Section>
  </xsl:template>

  <!-- The pages, in their order. -->
  <p:Pages>
    <p:Page>Deckblatt</p:Page>
    <p:Page>Notfallart</p:Page>
    <p:Page>Meldung</p:Page>
    <p:Page>Datenblatt</p:Page>
    <p:Page>Maßnahmen</p:Page>
  </p:Pages>
</xsl:stylesheet>
