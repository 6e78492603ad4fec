using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PolaroidCompany
{
    /// <summary>
    /// 카드 위에 붙인 도장 하나. x, y are the centre in card pixels (528x642, origin bottom left),
    /// rot is in degrees as the paint screen turns its view.
    /// </summary>
    internal struct Sticker
    {
        public int idx;
        public float x, y, scale, rot;

        // Text form: "idx,x,y,scale,rot" records joined by ';', invariant culture, so every
        // peer and every save reads the same numbers.
        public static string Encode(List<Sticker> list)
        {
            var sb = new StringBuilder();
            foreach (var s in list)
            {
                if (sb.Length > 0) sb.Append(';');
                sb.Append(string.Format(CultureInfo.InvariantCulture, "{0},{1:R},{2:R},{3:R},{4:R}", s.idx, s.x, s.y, s.scale, s.rot));
            }
            return sb.ToString();
        }

        // A record that cannot be read is skipped, so one damaged entry doesn't lose the others.
        public static List<Sticker> Decode(string text)
        {
            var list = new List<Sticker>();
            if (string.IsNullOrEmpty(text)) return list;
            var inv = CultureInfo.InvariantCulture;
            foreach (string rec in text.Split(';'))
            {
                string[] p = rec.Split(',');
                if (p.Length == 5
                    && int.TryParse(p[0], NumberStyles.Integer, inv, out int idx)
                    && float.TryParse(p[1], NumberStyles.Float, inv, out float x)
                    && float.TryParse(p[2], NumberStyles.Float, inv, out float y)
                    && float.TryParse(p[3], NumberStyles.Float, inv, out float scale)
                    && float.TryParse(p[4], NumberStyles.Float, inv, out float rot))
                    list.Add(new Sticker { idx = idx, x = x, y = y, scale = scale, rot = rot });
            }
            return list;
        }
    }
}
