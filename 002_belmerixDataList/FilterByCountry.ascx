<%@ Control Language="C#" Inherits="belmerix.Data.List.FilterSortBase" %>
<%@ Import Namespace="System.Data" %>
<script runat="server">
// A sample filter/sort control: keeps the entries whose "country" answer holds the text given,
// sorted by country.
public override DataView FilterSort(DataTable dtForm)
{
	dtForm.Columns.Add("Country");
	foreach (DataRow row in dtForm.Rows)
	{
		SetResultSetId((int)row["ResultSetId"]);
		row["Country"] = Form("country") ?? "";
	}
	DataView view = new DataView(dtForm);
	view.RowFilter = "Country LIKE '%" + txtCountry.Text.Replace("'", "''").Replace("[", "[[]").Replace("%", "[%]").Replace("*", "[*]") + "%'";
	view.Sort = "Country";
	return view;
}
</script>
Country: <asp:TextBox ID="txtCountry" runat="server" /> <asp:Button ID="btnFilter" runat="server" Text="Filter" />
