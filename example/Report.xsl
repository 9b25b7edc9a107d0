<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:fo="http://www.w3.org/1999/XSL/Format">
	<xsl:template match="/Report">
		<fo:root>
			<fo:layout-master-set>
				<fo:simple-page-master master-name="page" page-height="29.7cm" page-width="21cm" margin="2cm">
					<fo:region-body/>
				</fo:simple-page-master>
			</fo:layout-master-set>
			<fo:page-sequence master-reference="page">
				<fo:flow flow-name="xsl-region-body">
					<fo:block font-size="16pt"><xsl:value-of select="Title"/></fo:block>
					<xsl:apply-templates select="Ledger|Section[@display='true']"/>
				</fo:flow>
			</fo:page-sequence>
		</fo:root>
	</xsl:template>

	<xsl:template match="Ledger">
		<fo:table>
			<xsl:for-each select="Col[@display='True']">
				<fo:table-column column-width="{@width}"/>
			</xsl:for-each>
			<fo:table-header>
				<fo:table-row>
					<xsl:for-each select="Col[@display='True']">
						<fo:table-cell><fo:block font-weight="bold"><xsl:value-of select="."/></fo:block></fo:table-cell>
					</xsl:for-each>
				</fo:table-row>
			</fo:table-header>
			<fo:table-body>
				<xsl:for-each select="Row">
					<fo:table-row>
						<xsl:for-each select="Cell">
							<fo:table-cell><fo:block><xsl:value-of select="."/></fo:block></fo:table-cell>
						</xsl:for-each>
					</fo:table-row>
				</xsl:for-each>
			</fo:table-body>
		</fo:table>
	</xsl:template>

	<xsl:template match="Section">
		<fo:block font-weight="bold"><xsl:value-of select="Heading"/></fo:block>
		<fo:block><xsl:value-of select="Text"/></fo:block>
	</xsl:template>
</xsl:stylesheet>
