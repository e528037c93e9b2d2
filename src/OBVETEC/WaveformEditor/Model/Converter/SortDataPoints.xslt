<?xml version="1.0" encoding="utf-8"?>
<!-- Version 1.0 to 1.01: copies the document and orders each Waveform's data points (Value elements) by time. -->
<xsl:stylesheet version="1.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:w="http://www.vector-informatik.de/TSO/WaveformEditor">

  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()" />
    </xsl:copy>
  </xsl:template>

  <xsl:template match="/w:WaveformEditor/@version">
    <xsl:attribute name="version">1.01</xsl:attribute>
  </xsl:template>

  <xsl:template match="w:Waveform">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()[not(self::w:Value)]" />
      <xsl:apply-templates select="w:Value">
        <xsl:sort select="@time" data-type="number" />
      </xsl:apply-templates>
    </xsl:copy>
  </xsl:template>

</xsl:stylesheet>
