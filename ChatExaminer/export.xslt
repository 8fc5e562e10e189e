<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the XML that File > Reports exports into one HTML page: each chat base with its owner,
     contacts and their messages, journal and pictures, then the bookmarks. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />

  <xsl:template match="/">
    <html>
      <head>
        <title>Chat Examiner report</title>
      </head>
      <body>
        <h1>Chat Examiner report</h1>
        <xsl:for-each select="DataChatExaminer/Chat">
          <xsl:variable name="chat" select="key" />
          <h2>Chat base <xsl:value-of select="name" /></h2>
          <p>MD5: <xsl:value-of select="md5" /></p>
          <xsl:for-each select="ChatOwner">
            <h3>Owner</h3>
            <xsl:call-template name="person" />
          </xsl:for-each>
          <h3>Contacts</h3>
          <xsl:for-each select="Contacts">
            <h4><xsl:value-of select="nickName" /> (<xsl:value-of select="uin" />)</h4>
            <xsl:call-template name="person" />
            <table border="1">
              <tr><th>Time</th><th>From</th><th>Direction</th><th>Text</th></tr>
              <xsl:for-each select="Message">
                <tr>
                  <td><xsl:value-of select="time" /></td>
                  <td><xsl:value-of select="sender" /></td>
                  <td><xsl:choose><xsl:when test="sent = 'true'">sent</xsl:when><xsl:otherwise>received</xsl:otherwise></xsl:choose></td>
                  <td><xsl:value-of select="text" /></td>
                </tr>
              </xsl:for-each>
            </table>
          </xsl:for-each>
          <xsl:if test="../Journal[chat = $chat]">
            <h3>Journal</h3>
            <table border="1">
              <tr><th>Time</th><th>Caption</th><th>Description</th></tr>
              <xsl:for-each select="../Journal[chat = $chat]">
                <tr>
                  <td><xsl:value-of select="time" /></td>
                  <td><xsl:value-of select="caption" /></td>
                  <td><xsl:value-of select="description" /></td>
                </tr>
              </xsl:for-each>
            </table>
          </xsl:if>
          <xsl:if test="../Images[chat = $chat]">
            <h3>Pictures</h3>
            <table border="1">
              <tr><th>Picture</th><th>Time</th><th>From</th><th>To</th><th>Description</th></tr>
              <xsl:for-each select="../Images[chat = $chat]">
                <tr>
                  <td><a href="{exportFilePath}"><img src="{exportThumbPath}" alt="{fileName}" width="64" /></a></td>
                  <td><xsl:value-of select="time" /></td>
                  <td><xsl:value-of select="senderUID" /></td>
                  <td><xsl:value-of select="recipientUID" /></td>
                  <td><xsl:value-of select="description" /></td>
                </tr>
              </xsl:for-each>
            </table>
          </xsl:if>
        </xsl:for-each>
        <xsl:if test="DataChatExaminer/BookMarks">
          <h2>Bookmarks</h2>
          <table border="1">
            <tr><th>Name</th><th>Description</th><th>Content</th></tr>
            <xsl:for-each select="DataChatExaminer/BookMarks">
              <tr>
                <td><xsl:value-of select="NameBookMark" /></td>
                <td><xsl:value-of select="DescriptionBookMark" /></td>
                <td><xsl:value-of select="MessageBookMark" /></td>
              </tr>
            </xsl:for-each>
          </table>
        </xsl:if>
      </body>
    </html>
  </xsl:template>

  <xsl:template name="person">
    <table border="1">
      <tr><th>UIN</th><th>Nick name</th><th>First name</th><th>Last name</th><th>E-mail</th><th>Age</th><th>Gender</th></tr>
      <tr>
        <td><xsl:value-of select="uin" /></td>
        <td><xsl:value-of select="nickName" /></td>
        <td><xsl:value-of select="firstName" /></td>
        <td><xsl:value-of select="lastName" /></td>
        <td><xsl:value-of select="email" /></td>
        <td><xsl:value-of select="age" /></td>
        <td><xsl:value-of select="gender" /></td>
      </tr>
    </table>
  </xsl:template>
</xsl:stylesheet>
