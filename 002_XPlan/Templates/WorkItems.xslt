<?xml version="1.0" encoding="utf-8"?>
<!-- Renders the work items of an XML export as an HTML table. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <xsl:template match="/WorkItems">
    <html>
      <head>
        <title>XPlan - Work items</title>
      </head>
      <body>
        <table border="1" cellspacing="0" cellpadding="4">
          <tr>
            <th>Code</th>
            <th>Type</th>
            <th>Title</th>
            <th>State</th>
            <th>Priority</th>
            <th>Importance</th>
            <th>Need</th>
            <th>Urgency</th>
            <th>Effort (days)</th>
            <th>Start</th>
            <th>End</th>
            <th>Due</th>
            <th>Parents</th>
            <th>Tags</th>
          </tr>
          <xsl:for-each select="WorkItem">
            <tr>
              <td><xsl:value-of select="Code"/></td>
              <td><xsl:value-of select="Type"/></td>
              <td><xsl:value-of select="Title"/></td>
              <td><xsl:value-of select="StateName"/></td>
              <td><xsl:value-of select="Priority"/></td>
              <td><xsl:value-of select="Importance"/></td>
              <td><xsl:value-of select="Need"/></td>
              <td><xsl:value-of select="Urgency"/></td>
              <td>
                <xsl:value-of select="EffortMin"/>
                <xsl:if test="EffortMax != EffortMin"> - <xsl:value-of select="EffortMax"/></xsl:if>
              </td>
              <td><xsl:value-of select="StartDate"/></td>
              <td><xsl:value-of select="EndDate"/></td>
              <td><xsl:value-of select="DueDate"/></td>
              <td><xsl:value-of select="Parents"/></td>
              <td><xsl:value-of select="Tags"/></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
