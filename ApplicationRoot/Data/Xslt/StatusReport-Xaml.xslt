<?xml version="1.0" encoding="utf-8"?>
<!-- The status report of a checked study or emergency: each finding, or that the case passed. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:import href="Study-Xaml.xslt" />

  <xsl:template match="/">
    <FlowDocument FontFamily="Segoe UI" FontSize="14" PagePadding="48" ColumnWidth="10000">
      <xsl:call-template name="Heading"><xsl:with-param name="Text" select="StatusReport/@DisplayTitle" /></xsl:call-template>
      <xsl:call-template name="Line">
        <xsl:with-param name="Label">Art</xsl:with-param>
        <xsl:with-param name="Value"><xsl:choose><xsl:when test="StatusReport/@MedicalCaseType = 'Study'">Fallbeispiel</xsl:when><xsl:otherwise>Notfallart</xsl:otherwise></xsl:choose></xsl:with-param>
      </xsl:call-template>
      <xsl:call-template name="Line"><xsl:with-param name="Label">Titel</xsl:with-param><xsl:with-param name="Value" select="StatusReport/@MedicalCaseTitle" /></xsl:call-template>
      <xsl:if test="StatusReport/@DataFilePath">
        <xsl:call-template name="Line"><xsl:with-param name="Label">Datei</xsl:with-param><xsl:with-param name="Value" select="StatusReport/@DataFilePath" /></xsl:call-template>
      </xsl:if>
      <xsl:choose>
        <xsl:when test="StatusReport/Findings">
          <xsl:call-template name="Subheading"><xsl:with-param name="Text">Befunde</xsl:with-param></xsl:call-template>
          <xsl:call-template name="Items"><xsl:with-param name="Items" select="StatusReport/Findings/*" /></xsl:call-template>
        </xsl:when>
        <xsl:otherwise><Paragraph>Die Prüfung ergab keinen Befund.</Paragraph></xsl:otherwise>
      </xsl:choose>
    </FlowDocument>
  </xsl:template>
</xsl:stylesheet>
