<%@ Page Language="C#" Inherits="Welririx.Billing.PenaltyTableCreateDetail" %>
<div>
	<wx:NavigationBar id="nbCreateNewPenaltyDetail" runat="server" />
	<wx:GroupArea id="gaCreateNewPenaltyDetail" runat="server" Text="Create New Penalty Detail" />
	<wx:GroupArea id="gaAccountAddress" runat="server" Text="Account, Address or Service" />
	<wx:Label id="lblAddressService" runat="server" Text="Account / Address" />
	<wx:Grid id="gdAccountAddress" runat="server" KeyField="gcAccountAddressNodeSource">
		<wx:GridColumn id="gcAccountAddress" runat="server" DataField="gcAccountAddress" HeaderText="Name" />
		<wx:GridColumn id="gcAccountAddressQualifiedColumn" runat="server" DataField="gcAccountAddressQualifiedColumn" HeaderText="Column" />
		<wx:GridColumn id="gcAccountAddressProductFamily" runat="server" DataField="gcAccountAddressProductFamily" HeaderText="Product Family" />
		<wx:GridColumn id="gcAccountAddressNodeSource" runat="server" DataField="gcAccountAddressNodeSource" HeaderText="Source" />
		<wx:GridColumn id="gcAccountAddressCanHaveChildren" runat="server" DataField="gcAccountAddressCanHaveChildren" HeaderText="Children" />
		<wx:GridColumn id="gcAccountAddressPenaltyType" runat="server" DataField="gcAccountAddressPenaltyType" HeaderText="Penalty Type" />
	</wx:Grid>
	<wx:Label id="lblAccountService" runat="server" Text="Service" />
	<wx:Grid id="gdService" runat="server" KeyField="gcServiceQualifiedColumn">
		<wx:GridColumn id="gcServiceQualifiedColumn" runat="server" DataField="gcServiceQualifiedColumn" HeaderText="Column" />
	</wx:Grid>
	<wx:Label id="Label1" runat="server" Text="Penalty Model" />
	<wx:RadioButtonArray id="rbaPenaltyModel" runat="server" Values="Periodic,Monthly,OneTime" />
	<wx:Label id="lblPeriodic" runat="server" Text="Periodic" />
	<wx:Label id="lblMonthly" runat="server" Text="Monthly" />
	<wx:Label id="lblOneTime" runat="server" Text="One Time" />
</div>
