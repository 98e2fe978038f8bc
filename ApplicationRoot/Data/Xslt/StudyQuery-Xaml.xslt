<?xml version="1.0" encoding="utf-8"?>
<!-- The result of a study search: each study found, linked to its data page, with the lines that
     match when the search asks for details. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:import href="Study-Xaml.xslt" />

  <xsl:template match="/">
    <FlowDocument FontFamily="Segoe UI" FontSize="14" PagePadding="12" ColumnWidth="10000">
      <xsl:call-template name="Line">
        <xsl:with-param name="Label">Suche</xsl:with-param>
        <xsl:with-param name="Value" select="concat(StudyQueryResult/@Pattern, ' (', count(StudyQueryResult/Study), ' Fallbeispiele)')" />
      </xsl:call-template>
      <xsl:for-each select="StudyQueryResult/Study">
        <Paragraph Margin="0,8,0,0"><Hyperlink NavigateUri="StudyDataPage::{@Titel}"><xsl:value-of select="@Titel" /></Hyperlink></Paragraph>
        <xsl:if test="Line">
          <xsl:call-template name="Items"><xsl:with-param name="Items" select="Line" /></xsl:call-template>
        </xsl:if>
      </xsl:for-each>
    </FlowDocument>
  </xsl:template>
</xsl:stylesheet>
