<?xml version="1.0"?>
<!-- Stands in for Windows Phone's XAML build: writes the partial class of one .xaml file. Names inside
     a DataTemplate get no field. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
  <xsl:output method="text" />
  <xsl:param name="uri" />
  <xsl:variable name="named" select="//*[@x:Name][not(ancestor::*[local-name() = 'DataTemplate'])]" />
  <xsl:template match="/*">
namespace <xsl:value-of select="substring-before(@x:Class, '.')" />
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    public partial class <xsl:value-of select="substring-after(@x:Class, '.')" />
    {<xsl:for-each select="$named">
        internal <xsl:apply-templates select="." mode="type" /><xsl:value-of select="concat(' ', @x:Name)" />;</xsl:for-each>

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new System.Uri("<xsl:value-of select="$uri" />", System.UriKind.Relative));<xsl:for-each select="$named">
            <xsl:value-of select="concat('&#10;            ', @x:Name)" /> = (<xsl:apply-templates select="." mode="type" />)FindName("<xsl:value-of select="@x:Name" />");</xsl:for-each>
        }
    }
}
  </xsl:template>
  <xsl:template match="*" mode="type">
    <xsl:variable name="ns" select="substring-before(concat(substring-after(namespace-uri(), 'clr-namespace:'), ';'), ';')" />
    <xsl:if test="$ns">global::<xsl:value-of select="$ns" />.</xsl:if>
    <xsl:value-of select="local-name()" />
  </xsl:template>
</xsl:stylesheet>
