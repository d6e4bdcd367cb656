<?xml version="1.0" encoding="utf-8"?>
<!-- Upgrades a version 0.58 mission file to 0.59: the version number changes, everything else is copied. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" />
  <xsl:template match="@*|node()">
    <xsl:copy><xsl:apply-templates select="@*|node()" /></xsl:copy>
  </xsl:template>
  <xsl:template match="/MissionEditor.Mission/@Version">
    <xsl:attribute name="Version">0.59</xsl:attribute>
  </xsl:template>
</xsl:stylesheet>
