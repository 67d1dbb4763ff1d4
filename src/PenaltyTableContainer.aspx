<%@ Page Language="C#" %>
<div>
	<wx:Container id="uccTableInfo" runat="server" />
</div>
