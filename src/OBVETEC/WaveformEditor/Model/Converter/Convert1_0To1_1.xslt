<?xml version="1.0" encoding="utf-8"?>
<!-- Version 1.01 to 1.1: copies the document and turns each two neighbouring data points (Value elements)
     of a Waveform into a Ramp segment. -->
<xsl:stylesheet version="1.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:w="http://www.vector-informatik.de/TSO/WaveformEditor"
    xmlns="http://www.vector-informatik.de/TSO/WaveformEditor"
    exclude-result-prefixes="w">

  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()" />
    </xsl:copy>
  </xsl:template>

  <xsl:template match="/w:WaveformEditor/@version">
    <xsl:attribute name="version">1.1</xsl:attribute>
  </xsl:template>

  <xsl:template match="w:Waveform">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()[not(self::w:Value)]" />
      <Segments>
        <xsl:apply-templates select="w:Value[following-sibling::w:Value]" />
      </Segments>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="w:Value">
    <xsl:variable name="next" select="following-sibling::w:Value[1]" />
    <Segment type="Ramp">
      <xsl:copy-of select="../w:Properties/@linearInterpolation" />
      <Duration><xsl:value-of select="$next/@time - @time" /></Duration>
      <Start><xsl:value-of select="@yValue" /></Start>
      <Stop><xsl:value-of select="$next/@yValue" /></Stop>
    </Segment>
  </xsl:template>

</xsl:stylesheet>
