<%@ Control Language="C#" %>
<div>
	<wx:EditBox id="ebEffectiveDate" runat="server" DataField="PenaltyTableDetail.EffectiveDate" />
	<wx:CheckBox id="cbIsDailyInterest" runat="server" DataField="PenaltyTableDetail.IsDailyInterest" />
	<wx:EditBox id="ebMaxAmount" runat="server" DataField="PenaltyTableDetail.MaxAmount" />
	<wx:EditBox id="ebMinAmount" runat="server" DataField="PenaltyTableDetail.MinAmount" />
	<wx:Grid id="gdInitialPenaltyTableFreq" runat="server" DataSource="PenaltyTableFrequencyInitialCollection" KeyField="PenaltyTableFrequencyKey">
		<wx:GridColumn id="gcPenaltyTableFrequencyKey" runat="server" DataField="PenaltyTableFrequencyKey" HeaderText="Key" />
		<wx:GridColumn id="gcNumberOfDays" runat="server" DataField="NumberOfDays" HeaderText="Days" />
		<wx:GridColumn id="gcPenaltyPercentage" runat="server" DataField="PenaltyPercentage" HeaderText="Percentage" />
		<wx:GridColumn id="gcPenaltyFlat" runat="server" DataField="FlatAmount" HeaderText="Flat Amount" />
		<wx:GridColumn id="gcFormula" runat="server" DataField="Formula.HandlerDisplayName" HeaderText="Formula" />
		<wx:GridColumn id="gcPenaltyType" runat="server" DataField="PenaltyType" HeaderText="Type" />
		<wx:GridColumn id="gcSortOrder" runat="server" DataField="SortOrder" HeaderText="Order" />
	</wx:Grid>
</div>
