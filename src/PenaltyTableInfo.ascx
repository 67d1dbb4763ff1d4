<%@ Control Language="C#" %>
<div>
	<wx:EditBox id="ebPenaltyCode" runat="server" DataField="PenaltyTable.PenaltyCode.Code" />
	<wx:EditBox id="ebDescription" runat="server" DataField="PenaltyTable.PenaltyCode.Description" />
	<wx:EditBox id="ebEffectiveDate" runat="server" DataField="PenaltyTable.EffectiveDate" />
</div>
