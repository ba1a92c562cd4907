<%@ Control Language="C#" AutoEventWireup="true" Inherits="belmerix.Data.List.ViewList" %>
<asp:Panel ID="pnlList" runat="server">
<asp:PlaceHolder ID="phFilterSort" runat="server" />
<asp:GridView ID="grdList" runat="server" DataSourceID="odsList" AutoGenerateColumns="false" AllowPaging="true"
    AllowSorting="true" PageSize="10" GridLines="None" EnableViewState="false" EmptyDataText="No entries yet.">
  <Columns>
    <asp:TemplateField HeaderText="Entry" />
    <asp:BoundField DataField="UserName" HeaderText="By" SortExpression="UserName" />
    <asp:BoundField DataField="ResultTime" HeaderText="When" SortExpression="ResultTime" DataFormatString="{0:yyyy-MM-dd HH:mm}" />
  </Columns>
</asp:GridView>
<asp:ObjectDataSource ID="odsList" runat="server" TypeName="belmerix.Data.List.ResultSets" SelectMethod="GetResultsForForm" OnSelected="odsList_Selected">
  <SelectParameters>
    <asp:Parameter Name="sPortalId" />
    <asp:Parameter Name="FormIdName" />
    <asp:Parameter Name="QuestionIdName" />
    <asp:Parameter Name="SearchAnywhere" />
    <asp:Parameter Name="SessionRSID" />
    <asp:Parameter Name="SortExpression" />
    <asp:Parameter Name="FilterSortFile" />
    <asp:Parameter Name="sIsProfile" />
  </SelectParameters>
</asp:ObjectDataSource>
</asp:Panel>
