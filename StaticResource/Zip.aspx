<%@ Page Language="C#" Inherits="StaticResource.Zip" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>Zip</title></head>
<body>
    <form>
        <select id="mode"><option>1</option><option>2</option><option>3</option><option>4</option></select>
        <button type="button" id="zip">Zip</button>
        <asp:Literal ID="litTree" runat="server" />
        <pre id="result"></pre>
    </form>
    <script>
        // A heading's link shows or hides its list, a data-all box checks the boxes in its list,
        // and the button sends each checked file to ZipHandleSingle with the chosen mode.
        document.onclick = function (e) {
            var t = e.target, h = t.closest('h1');
            if (h && t.tagName == 'A') {
                var list = h.nextSibling.style;
                list.display = list.display ? '' : 'none';
                t.innerHTML = list.display ? '+' : '-';
            }
            if (t.hasAttribute('data-all')) {
                h.nextSibling.querySelectorAll('input').forEach(function (i) { i.checked = t.checked; });
            }
            if (t.id == 'zip') {
                document.querySelectorAll('input[value]:checked').forEach(function (i) {
                    fetch('ZipHandleSingle.ashx', { method: 'POST', body: new URLSearchParams({ filePath: i.value, mode: mode.value }) })
                        .then(function (r) { return r.text(); })
                        .then(function (text) { result.textContent += i.value + ' ' + (text || 'OK') + '\n'; });
                });
            }
        };
    </script>
</body>
</html>
