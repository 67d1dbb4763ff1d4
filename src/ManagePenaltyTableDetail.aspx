<%@ Page Language="C#" %>
<div>
	<wx:Tree id="trPenaltyTableTree" runat="server">
		<wx:TreeNode id="Root" Text="Penalty Codes" />
	</wx:Tree>
	<wx:Container id="uccDetailInfo" runat="server" />
</div>
