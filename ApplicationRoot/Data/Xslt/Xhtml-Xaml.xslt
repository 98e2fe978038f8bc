<?xml version="1.0" encoding="utf-8"?>
<!-- An XHTML page: headings, paragraphs, lists, images and links. A link becomes a Hyperlink whose
     reference is its href; an image's src is taken relative to the parameter BaseUri. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                xmlns:h="http://www.w3.org/1999/xhtml" exclude-result-prefixes="h">
  <xsl:output method="xml" indent="no" omit-xml-declaration="yes" encoding="utf-8" />
  <xsl:param name="BaseUri" />

  <xsl:template match="/">
    <FlowDocument FontFamily="Segoe UI" FontSize="14" PagePadding="48" ColumnWidth="10000">
      <xsl:apply-templates select="h:html/h:body/*" />
    </FlowDocument>
  </xsl:template>

  <xsl:template match="h:h1 | h:h2 | h:h3 | h:h4">
    <Paragraph FontWeight="Bold" FontSize="{26 - 4 * substring(local-name(), 2)}"><xsl:apply-templates /></Paragraph>
  </xsl:template>

  <xsl:template match="h:p">
    <Paragraph><xsl:apply-templates /></Paragraph>
  </xsl:template>

  <xsl:template match="h:div">
    <Section><xsl:apply-templates select="*" /></Section>
  </xsl:template>

  <xsl:template match="h:ul | h:ol">
    <List>
      <xsl:if test="self::h:ol"><xsl:attribute name="MarkerStyle">Decimal</xsl:attribute></xsl:if>
      <xsl:apply-templates select="h:li" />
    </List>
  </xsl:template>

  <xsl:template match="h:li">
    <ListItem>
      <Paragraph><xsl:apply-templates select="node()[not(self::h:ul or self::h:ol)]" /></Paragraph>
      <xsl:apply-templates select="h:ul | h:ol" />
    </ListItem>
  </xsl:template>

  <xsl:template match="h:a">
    <Hyperlink NavigateUri="{@href}"><xsl:apply-templates /></Hyperlink>
  </xsl:template>

  <xsl:template match="h:span">
    <Span><xsl:apply-templates /></Span>
  </xsl:template>

  <xsl:template match="h:b | h:strong">
    <Bold><xsl:apply-templates /></Bold>
  </xsl:template>

  <xsl:template match="h:i | h:em">
    <Italic><xsl:apply-templates /></Italic>
  </xsl:template>

  <xsl:template match="h:br">
    <LineBreak />
  </xsl:template>

  <xsl:template match="h:img">
    <InlineUIContainer><Image Source="{concat($BaseUri, @src)}" Stretch="None" ToolTip="{@title}" /></InlineUIContainer>
  </xsl:template>
</xsl:stylesheet>
