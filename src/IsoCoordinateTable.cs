/*
 * Maps integer coordinate keys to Vec3d offsets, built either from default keys or from XML, and
 * can write itself back to XML or turn a key into a label. The static constructor registers
 * loaders for two element names, and MakeXmlSource writes the same child names and attributes that
 * the XElement constructor reads.
 */
using System.Collections.Generic;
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
        /// Registering both da.dr.x() and XName lets elements under either name load through the
        /// same constructor.
        /// </summary>
        static IsoCoordinateTable()
        {
            XName = da.dr.by();
            Regs.Add(
                da.dr.x(),
                (element, baseDirectory, relFile, args) => new IsoCoordinateTable(element));
            Regs.Add(
                XName,
                (element, baseDirectory, relFile, args) => new IsoCoordinateTable(element));
        }

        public IsoCoordinateTable()
            : base()
        {
            // Seeds fifteen zero entries: 54000 to 59000 in steps of 1000, then 59100 to 59900 in
            // steps of 100.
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

        /// <summary>
        /// Only keys found in the XML are added, without the defaults; a repeated key keeps its
        /// last value, and a missing or non-integer key attribute throws.
        /// </summary>
        public IsoCoordinateTable(XElement src)
        {
            foreach (var element in src.Elements(da.dr.v()))
            {
                var key = int.Parse(
                    element.Attribute(da.dr.bZ()).Value);
                var point = new Vec3d(element.Attribute(da.dr.bz()).Value);
                this[key] = point;
            }
        }

        public XElement MakeXmlSource(
            string baseDirectory,
            string relFile,
            bool exhibitionOnly)
        {
            var result = new XElement(XName);
            result.Add(new XComment(
                da.dr.CA()));
            foreach (var pair in this)
            {
                result.Add(new XElement(
                    da.dr.v(),
                    new XAttribute(
                        da.dr.bZ(),
                        pair.Key),
                    new XAttribute(
                        da.dr.bz(),
                        pair.Value.ToString())));
            }
            return result;
        }

        public string GetCoordinateString(int coordinateKey)
        {
            // Keys up to 59000 use integer division, so 54000 gives 54; larger keys keep a
            // fraction, so 59100 gives 59.1 formatted with da.dr.Ca().
            if (coordinateKey <= 59000)
            {
                return da.dr.bp() + coordinateKey / 1000;
            }
            else
            {
                return da.dr.bp() + (coordinateKey / 1000d).ToString(da.dr.Ca());
            }
        }
    }
}
