<%@ Page Language="C#" AutoEventWireup="true" Inherits="Base_FormConfig_SysFormExportTemple" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>导出模板</title></head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="Label1" runat="server"></asp:Label>
        <asp:FileUpload ID="FileUpload1" runat="server" />
        <asp:Button ID="Button1" runat="server" Text="上传" OnClick="Button1_Click" />
    </form>
</body>
</html>
