<%@ Page Language="C#" %>
<div>
	<wx:Grid id="gdNodeInfo" runat="server" KeyField="gcAcccountAddressOrService">
	</wx:Grid>
</div>
