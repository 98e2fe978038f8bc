<?xml version="1.0" encoding="utf-8"?>
<!-- The error report: each exception of the chain, outermost first, and where it was thrown. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:import href="Study-Xaml.xslt" />

  <xsl:template match="/">
    <FlowDocument FontFamily="Segoe UI" FontSize="14" PagePadding="48" ColumnWidth="10000">
      <xsl:call-template name="Heading"><xsl:with-param name="Text">Fehlerreport</xsl:with-param></xsl:call-template>
      <xsl:for-each select="Exception/Failure">
        <xsl:call-template name="Subheading"><xsl:with-param name="Text" select="@Message" /></xsl:call-template>
        <xsl:call-template name="Line"><xsl:with-param name="Label">Art</xsl:with-param><xsl:with-param name="Value" select="@Type" /></xsl:call-template>
        <xsl:call-template name="Line"><xsl:with-param name="Label">Methode</xsl:with-param><xsl:with-param name="Value" select="@Method" /></xsl:call-template>
        <xsl:for-each select="Frame">
          <Paragraph Margin="0" FontFamily="Courier New" FontSize="11"><xsl:value-of select="." /></Paragraph>
        </xsl:for-each>
      </xsl:for-each>
    </FlowDocument>
  </xsl:template>
</xsl:stylesheet>
