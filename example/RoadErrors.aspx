<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<body>
<form id="Form1" runat="server">
  <w:Grid id="errorGrid" runat="server" Title="Refused records">
    <w:GridColumn runat="server" Bind="Record.PrimaryKey" DisplayName="Key" />
    <w:GridColumn runat="server" Bind="Error.Message" DisplayName="Error" />
  </w:Grid>
  <w:Grid id="generalGrid" runat="server" Title="General errors">
    <w:GridColumn runat="server" Bind="Error.Message" DisplayName="Error" />
  </w:Grid>
</form>
</body>
</html>
