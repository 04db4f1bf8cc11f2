using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Hi.Common.XmlUtils;
using Hi.Geom;
using static Hi.Common.XmlUtils.XFactory;

namespace Hi.Numerical
{
    public class IsoCoordinateTable
        : Dictionary<int, Vec3d>, IMakeXmlSource
    {
        public static string XName;

        /// <summary>
        /// Registers the constructor under two element names, so either name loads a table through
        /// the shared registry.
        /// </summary>
        static IsoCoordinateTable()
        {
            XName = da.dr.by();
            Regs.Add(
                da.dr.x(),
                (b, c, d, e) => new IsoCoordinateTable(b));
            Regs.Add(
                XName,
                (b, c, d, e) => new IsoCoordinateTable(b));
        }

        public IsoCoordinateTable()
            : base()
        {
            // A new table starts with the fifteen standard offsets, all at the origin.
            this[54000] = Vec3d.Zero;
            this[55000] = Vec3d.Zero;
            this[56000] = Vec3d.Zero;
            this[57000] = Vec3d.Zero;
            this[58000] = Vec3d.Zero;
            this[59000] = Vec3d.Zero;
            this[59100] = Vec3d.Zero;
            this[59200] = Vec3d.Zero;
            this[59300] = Vec3d.Zero;
            this[59400] = Vec3d.Zero;
            this[59500] = Vec3d.Zero;
            this[59600] = Vec3d.Zero;
            this[59700] = Vec3d.Zero;
            this[59800] = Vec3d.Zero;
            this[59900] = Vec3d.Zero;
        }

        public IsoCoordinateTable(XElement src)
        {
            // Entries load over an empty table, so only the offsets present in the element exist
            // afterwards; a missing attribute or a non-integer key makes loading throw, and a
            // repeated key keeps the last point.
            foreach (var i in src.Elements(da.dr.v()))
            {
                var r = int.Parse(
                    i.Attribute(da.dr.bZ()).Value);
                var c = new Vec3d(i.Attribute(da.dr.bz()).Value);
                this[r] = c;
            }
        }

        public XElement MakeXmlSource(
            string baseDirectory,
            string relFile,
            bool exhibitionOnly)
        {
            var ans = new XElement(XName);
            ans.Add(new XComment(
                da.dr.CA()));
            // Each entry is written as one child element holding its integer key and the point's
            // text form, which the XML constructor reads back.
            foreach (var p in this)
            {
                ans.Add(new XElement(
                    da.dr.v(),
                    new XAttribute(
                        da.dr.bZ(),
                        p.Key),
                    new XAttribute(
                        da.dr.bz(),
                        p.Value.ToString())));
            }
            return ans;
        }

        public string GetCoordinateString(int coordinateKey)
        {
            // Keys up to 59000 print as a whole number, since integer division drops the
            // remainder, so 54000 becomes 54; larger keys such as 59100 keep their fraction and
            // print as 59.1, using the format passed below.
            if (coordinateKey <= 59000)
            {
                var a = new DefaultInterpolatedStringHandler(1, 1);
                a.AppendLiteral(da.dr.bp());
                a.AppendFormatted(coordinateKey / 1000);
                return a.ToStringAndClear();
            }
            else
            {
                var a = new DefaultInterpolatedStringHandler(1, 1);
                a.AppendLiteral(da.dr.bp());
                a.AppendFormatted(
                    ((double)coordinateKey) / 1000,
                    da.dr.Ca());
                return a.ToStringAndClear();
            }
        }
    }
}
