<?xml version="1.0" encoding="utf-8"?>
<!-- Makes the import script of one web shop order:
     <order id><customer id name email/><line sku quantity price/>...</order> -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:mamut="urn:mamut" exclude-result-prefixes="mamut">
  <xsl:template match="/order">
    <import>
      <xsl:if test="mamut:GetOrderId(concat(&quot;reference = '&quot;, @id, &quot;'&quot;), '') = ''">
        <xsl:variable name="contactId" select="mamut:GetContactId(concat(&quot;email = '&quot;, customer/@email, &quot;'&quot;), '')"/>
        <xsl:if test="$contactId = ''">
          <contact>
            <set name="Custid" type="int"><xsl:value-of select="mamut:GetNextCustomerId(10000)"/></set>
            <set name="Name"><xsl:value-of select="customer/@name"/></set>
            <set name="Email"><xsl:value-of select="customer/@email"/></set>
            <invoke method="save" expected="1"/>
            <get name="Contid" result="contactId"/>
            <get name="Custid" result="SaveCustomerNo:{customer/@id}"/>
          </contact>
        </xsl:if>
        <order>
          <set name="Contid" type="int">
            <xsl:choose>
              <xsl:when test="$contactId = ''"><valueOf>contactId</valueOf></xsl:when>
              <xsl:otherwise><xsl:value-of select="$contactId"/></xsl:otherwise>
            </xsl:choose>
          </set>
          <set name="Reference"><xsl:value-of select="@id"/></set>
        </order>
        <xsl:for-each select="line">
          <product>
            <set name="Prodno"><xsl:value-of select="@sku"/></set>
            <get name="Prodno" result="sku{position()}"/>
          </product>
          <orderLine number="sku{position()}" useNewLine="true">
            <set name="Quantity" type="int"><xsl:value-of select="@quantity"/></set>
            <set name="Price" type="double"><xsl:value-of select="@price"/></set>
          </orderLine>
        </xsl:for-each>
      </xsl:if>
    </import>
  </xsl:template>
</xsl:stylesheet>
