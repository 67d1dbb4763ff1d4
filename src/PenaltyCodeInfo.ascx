<%@ Control Language="C#" %>
<div>
	<wx:EditBox id="ebPenaltyCode" runat="server" DataField="PenaltyCode.Code" />
	<wx:EditBox id="ebDescription" runat="server" DataField="PenaltyCode.Description" />
</div>
