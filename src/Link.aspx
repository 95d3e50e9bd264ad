<%@ Page Language="C#" Inherits="Welririx.Core.Link" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<body>
<form id="Form1" runat="server">
  <w:NavigationBar id="nbStreetNameView" runat="server" />
  <w:GroupBox id="gbMain" runat="server">
    <w:GroupBox id="GroupBox2" runat="server">
      <w:Grid id="leftGrid" runat="server" OnRowAddRuleId="NewLeftGridItem">
        <w:GridColumn id="left_primaryCol" runat="server" Bind="PrimaryKey" DisplayName="Key" />
        <w:GridColumn id="GridColumn1" runat="server" />
      </w:Grid>
    </w:GroupBox>
    <w:GroupBox id="gbMain2" runat="server">
      <w:Grid id="rightGrid" runat="server" OnRowAddRuleId="NewRightGridItem">
        <w:GridColumn id="right_primaryKey" runat="server" Bind="PrimaryKey" DisplayName="Key" />
        <w:GridColumn id="GridColumn2" runat="server" />
      </w:Grid>
    </w:GroupBox>
    <w:Label id="lblCreateLink" runat="server" Text="Create link" />
  </w:GroupBox>
  <w:GroupBox id="GroupBox1" runat="server">
    <w:Grid id="linkGrid" runat="server">
      <w:GridColumn id="linkGrid_linkKey" runat="server" Bind="PrimaryKey" DisplayName="Link" />
      <w:GridColumn id="GridColumn3" runat="server" />
      <w:GridColumn id="GridColumn4" runat="server" />
    </w:Grid>
  </w:GroupBox>
</form>
</body>
</html>
