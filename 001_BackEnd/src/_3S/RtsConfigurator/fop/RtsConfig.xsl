<?xml version="1.0" encoding="ISO-8859-1"?>
<!-- Turns the documentation XML of the DocFile back end into XSL-FO for FOP (PDF). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:fo="http://www.w3.org/1999/XSL/Format">

  <xsl:template match="/documentation">
    <fo:root>
      <fo:layout-master-set>
        <fo:simple-page-master master-name="page" page-height="29.7cm" page-width="21cm" margin="2cm">
          <fo:region-body />
        </fo:simple-page-master>
      </fo:layout-master-set>
      <fo:page-sequence master-reference="page">
        <fo:flow flow-name="xsl-region-body" font-family="Helvetica" font-size="10pt">
          <fo:block font-size="18pt" font-weight="bold"><xsl:value-of select="projectdesc" /></fo:block>
          <fo:block space-after="12pt">Version <xsl:value-of select="docversion" />, <xsl:value-of select="filename" /></fo:block>
          <xsl:apply-templates select="component" />
        </fo:flow>
      </fo:page-sequence>
    </fo:root>
  </xsl:template>

  <xsl:template match="component">
    <fo:block space-before="12pt" border-top="0.5pt solid black"><xsl:apply-templates /></fo:block>
  </xsl:template>

  <xsl:template match="componentname">
    <fo:block font-size="14pt" font-weight="bold" space-after="4pt">Component <xsl:value-of select="." /></fo:block>
  </xsl:template>

  <xsl:template match="interfacename">
    <fo:block font-size="12pt" font-weight="bold" space-before="6pt">Interface <xsl:value-of select="." /></fo:block>
  </xsl:template>

  <xsl:template match="h1">
    <fo:block font-weight="bold" space-before="6pt"><xsl:apply-templates /></fo:block>
  </xsl:template>

  <xsl:template match="li">
    <fo:block start-indent="1cm">- <xsl:apply-templates /></fo:block>
  </xsl:template>

  <xsl:template match="csdef|functionname">
    <fo:block font-family="Courier"><xsl:apply-templates select="@returntype" /><xsl:text> </xsl:text>
      <xsl:apply-templates /><xsl:if test="@parameters">(<xsl:value-of select="@parameters" />)</xsl:if></fo:block>
  </xsl:template>

  <xsl:template match="element[@tasks]">
    <fo:block font-weight="bold" space-before="6pt">Tasks</fo:block><xsl:apply-templates />
  </xsl:template>

  <xsl:template match="element[@task]">
    <fo:block start-indent="1cm">Task <xsl:value-of select="name" />, priority <xsl:value-of select="priority" />,
      <xsl:value-of select="category" />: <xsl:value-of select="description" /></fo:block>
  </xsl:template>

  <xsl:template match="element[@define]">
    <fo:block space-before="4pt"><fo:inline font-weight="bold">Define <xsl:value-of select="name" /></fo:inline>
      (key <xsl:value-of select="key" /><xsl:if test="condition">, if <xsl:value-of select="condition" /></xsl:if>)</fo:block>
    <xsl:apply-templates select="description" />
  </xsl:template>

  <xsl:template match="element[@typedefinition]">
    <fo:block space-before="4pt" font-weight="bold">Type <xsl:value-of select="name" /> <xsl:value-of select="concat(' ', structname)" /></fo:block>
    <xsl:apply-templates select="description|members" />
  </xsl:template>

  <xsl:template match="member">
    <fo:block font-family="Courier" start-indent="1cm"><xsl:value-of select="concat(vartype, ' ', varname)" />;</fo:block>
  </xsl:template>

  <!-- Everything else is a block of its text: description, p, ul, csdesc, the interface element. -->
  <xsl:template match="*">
    <fo:block><xsl:apply-templates /></fo:block>
  </xsl:template>

</xsl:stylesheet>
