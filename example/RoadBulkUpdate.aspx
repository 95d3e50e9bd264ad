<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<body>
<form id="Form1" runat="server">
  <w:GroupBox id="gbRoad" runat="server" GroupBoxTitle="Road">
    <w:TextBox id="txtName" runat="server" Bind="Road_0.Name" Required="true" />
    <w:TextBox id="txtClass" runat="server" Bind="Road_0.Class" />
    <w:TextBox id="txtSurface" runat="server" Bind="Road_0.Surface" />
    <w:TextBox id="txtSpeedLimit" runat="server" Bind="Road_0.SpeedLimit" />
  </w:GroupBox>
  <w:GroupBox id="gbLanes" runat="server" GroupBoxTitle="Lanes">
    <asp:DropDownList id="ddlLaneAction" runat="server" Enabled="false">
      <asp:ListItem>None</asp:ListItem>
      <asp:ListItem>Add</asp:ListItem>
      <asp:ListItem>Clear</asp:ListItem>
      <asp:ListItem>Set</asp:ListItem>
    </asp:DropDownList>
    <w:TextBox id="txtWidth" runat="server" Bind="Lane_0.Width" />
    <w:TextBox id="txtMarking" runat="server" Bind="Lane_0.Marking" />
    <w:TextBox id="txtExpire" runat="server" Bind="Lane_0.ExpireDate" />
    <w:GroupBox id="gbLaneSearch" runat="server" GroupBoxTitle="Find lanes">
      <w:TextBox id="txtSide" runat="server" Bind="Lane_0.Side" />
    </w:GroupBox>
  </w:GroupBox>
</form>
</body>
</html>
