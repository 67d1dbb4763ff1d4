<%@ Page Language="C#" %>
<div>
	<wx:Grid id="gdFormula" runat="server" KeyField="FormulaHandlerKey">
		<wx:GridColumn id="gcDispName" runat="server" DataField="gcDispName" HeaderText="Formula" />
	</wx:Grid>
</div>
