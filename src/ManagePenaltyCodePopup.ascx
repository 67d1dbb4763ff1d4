<%@ Control Language="C#" %>
<div>
	<wx:EditBox id="SearchEdit_ebPenaltyCode" runat="server" />
	<wx:EditBox id="SearchEdit_ebDescription" runat="server" />
	<wx:Grid id="gdPenaltyCode" runat="server" DataSource="Welririx.Billing.PenaltyCodeCollection" KeyField="PenaltyCodeKey">
		<wx:GridColumn id="gcCode" runat="server" DataField="Code" HeaderText="Penalty Code" />
		<wx:GridColumn id="gcDescription" runat="server" DataField="Description" HeaderText="Description" />
	</wx:Grid>
</div>
