<?xml version="1.0" encoding="utf-8"?>
<!-- The summary of an exercise file: the summary of a training file, with the location scene. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="TrainingSummary-Xaml.xslt" />
</xsl:stylesheet>
