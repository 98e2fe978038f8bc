<?xml version="1.0" encoding="utf-8"?>
<!-- The scripts or the data pages of a training or an exercise: a collection of StudyScript or
     StudyDataPage data, rendered as the study documents are. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:import href="StudyScript-Xaml.xslt" />
  <xsl:import href="StudyDataPage-Xaml.xslt" />
</xsl:stylesheet>
