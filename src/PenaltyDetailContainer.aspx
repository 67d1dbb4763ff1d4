<%@ Page Language="C#" %>
<div>
	<wx:Container id="uccPeriodicInfo" runat="server" />
	<wx:Button id="btnClonePenaltyTableDetail" runat="server" Text="Clone" Rule="OnClonePenaltyTableDetail" />
</div>
