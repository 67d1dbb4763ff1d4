<%@ Page Language="C#" %>
<div>
	<wx:Container id="uccCodeInfo" runat="server" />
</div>
