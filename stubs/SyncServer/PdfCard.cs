// Stand-in for the sync server's report renderer: a plain one-page PDF with the friendly name as
// title and the stored record's fields as "Name: value" lines in Helvetica.
using System.Text;
using System.Text.Json.Nodes;

namespace SyncServer
{
    public static class PdfCard
    {
        const int LinesPerColumn = 62;

        public static byte[] Write(string title, JsonObject record, string missing)
        {
            var lines = new List<string>();
            if (record == null)
                lines.Add(missing);
            else
                foreach (var p in record)
                {
                    if (p.Value == null)
                        continue;
                    var value = p.Value is JsonValue ? p.Value.ToString() : p.Value.ToJsonString();
                    var line = p.Key + ": " + value;
                    lines.Add(line.Length > 60 ? line.Substring(0, 57) + "..." : line);
                }

            var content = new StringBuilder();
            content.Append("BT /F1 14 Tf 40 750 Td (").Append(Escape(title)).Append(") Tj ET\n");
            for (int i = 0; i < lines.Count && i < 2 * LinesPerColumn; i++)
            {
                int x = i < LinesPerColumn ? 40 : 316;
                int y = 725 - (i % LinesPerColumn) * 11;
                content.Append("BT /F1 8 Tf ").Append(x).Append(' ').Append(y).Append(" Td (").Append(Escape(lines[i])).Append(") Tj ET\n");
            }

            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "endstream",
                "<< /Title (" + Escape(title) + ") /Producer (sync server stand-in) >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var o in offsets)
                pdf.Append(o.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R /Info 6 0 R >>\nstartxref\n")
                .Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        // Only printable ASCII goes into the file, so characters and bytes count alike.
        static string Escape(string text)
        {
            var sb = new StringBuilder();
            foreach (var c in text ?? "")
            {
                if (c == '\\' || c == '(' || c == ')')
                    sb.Append('\\').Append(c);
                else
                    sb.Append(c >= ' ' && c <= '~' ? c : '?');
            }
            return sb.ToString();
        }
    }
}
