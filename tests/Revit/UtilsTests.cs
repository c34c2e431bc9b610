/*
 * Tests the RenbeRia helpers on Host's documents: dimensions losing zero segments, pipe curve
 * references, colour overrides in a view, a rebar shape map saved under the user data folder,
 * RebarBarTypeWrapper lookups and lists, and the XML round trip of conditions and categories. Each
 * test builds its own Host and adds its own elements. Only shared statics, such as
 * RebarTypeService.Instance, and files under Constants.UserDataDirectory carry over between tests.
 * ShapeMap at the end derives BaseRebarShapeMap to reach its protected load, save and shape-holder
 * helpers.
 */
#pragma warning disable 612, 618 // the rebar helpers under test are marked obsolete, and stay public
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using LanleTroAPI;
using mprColorizer.Enums;
using RenbeRia.Enums;
using RenbeRia.Models;
using RenbeRia.Models.Internal;
using RenbeRia.Models.RebarShapeMap;
using RenbeRia.Utils;
using Xunit;

namespace Tests.Revit
{
    [Collection(Host.Collection)]
    public class UtilsTests
    {
        [Fact]
        public void ZeroSegmentsAreRemovedAndGridAndLevelReferencesFixed()
        {
            var host = new Host();
            var grid = host.Add(new Grid());
            var level = host.Add(new Level());
            var walls = Enumerable.Range(0, 2).Select(_ => host.Add(new Wall())).ToList();
            var dimension = host.Add(new Dimension());
            // Segment i lies between references i and i + 1: 5 from grid to level, 0 from level to
            // walls[0], and 3 from walls[0] to walls[1].
            foreach (var value in new[] { 5.0, 0, 3 })
                dimension.Segments.Append(new DimensionSegment(value));
            foreach (var element in new Element[] { grid, level, walls[0], walls[1] })
                dimension.References.Append(Reference.ToPart(element, "face"));

            Assert.True(Dimensions.TryRemoveZeroes(dimension, out var references));
            // The reference after the zero segment, walls[0], is expected to be dropped, leaving
            // grid, level and walls[1].
            Assert.Equal(new[] { grid.Id, level.Id, walls[1].Id }, references.OfType<Reference>().Select(r => r.ElementId));
            // The grid reference comes back as the bare element id, while the wall reference keeps
            // its face part.
            Assert.Equal(grid.Id.ToString(), references.get_Item(0).ConvertToStableRepresentation(host.Document));
            Assert.Equal(walls[1].Id + ":face", references.get_Item(2).ConvertToStableRepresentation(host.Document));
            var whole = host.Add(new Dimension());
            whole.Segments.Append(new DimensionSegment(5));
            Assert.False(Dimensions.TryRemoveZeroes(whole, out _));
        }

        [Fact]
        public void PipeCurveReferenceIsFixedToTheEndOfItsCenterLine()
        {
            var host = new Host();
            host.Document.ActiveView = host.Add(new View());
            // The line carries a style of the pipe curves category, so it counts as the pipe's
            // centre line.
            var style = host.Add(new GraphicsStyle { GraphicsStyleCategory = Category.GetCategory(host.Document, BuiltInCategory.OST_PipeCurves) });
            var pipe = host.Add(new Pipe(), BuiltInCategory.OST_PipeCurves);
            var line = Line.CreateBound(XYZ.Zero, XYZ.BasisZ);
            line.GraphicsStyleId = style.Id;
            line.EndPointReferences[1] = Reference.ToPart(pipe, "end1");
            pipe.Geometry.Add(line);

            // A reference ending in /1 is expected to resolve to the very object stored as the
            // line's end reference 1.
            var fixedReference = Reference.ToPart(pipe, "Curve:Curve-8f2b:0:LINEAR/1").FixReference(host.Document);
            var withoutEnd = Reference.ToPart(pipe, "Curve:0:LINEAR").FixReference(host.Document);

            Assert.Same(line.EndPointReferences[1], fixedReference);
            Assert.Equal(pipe.Id + ":Curve:LINEAR", withoutEnd.ConvertToStableRepresentation(host.Document));
        }

        [Fact]
        public void ElementIsColoured()
        {
            var host = new Host();
            var view = host.Add(new View());
            // Added before the solid pattern, so the solid one must be found by IsSolidFill and
            // not by being collected first.
            host.Add(new FillPatternElement()); // a hatch, collected first
            var pattern = host.Add(new FillPatternElement { Pattern = { IsSolidFill = true } });
            var wall = host.Add(new Wall(), BuiltInCategory.OST_Walls);
            var red = new Color(255, 0, 0);

            // Colorize runs inside a started transaction, as changing view overrides needs one in
            // Revit.
            using (var transaction = new Transaction(host.Document, "colour"))
            {
                transaction.Start();
                wall.Colorize(view, ColorizeZone.Faces, red);
                transaction.Commit();
            }

            var overrides = view.GetElementOverrides(wall.Id);
            Assert.Same(red, overrides.SurfaceForegroundPatternColor);
            Assert.Equal(pattern.Id, overrides.CutForegroundPatternId);
            Assert.False(overrides.ProjectionLineColor.IsValid);
        }

        [Fact]
        public void RebarShapeMapIsSavedAndReadBack()
        {
            var host = new Host();
            host.Add(new RebarShape { Name = "S2" });
            host.Add(new RebarShape { Name = "S1" });
            // L1 has two segments and T1 the stirrup style, so neither is expected among the
            // straight shapes.
            host.Add(new RebarShape { Name = "L1", NumberOfSegments = 2 });
            host.Add(new RebarShape { Name = "T1", RebarStyle = RebarStyle.StirrupTie });
            var directory = "RebarMapTest" + Guid.NewGuid().ToString("N");
            var map = new ShapeMap(directory, host.Document);

            Assert.False(map.Read());
            // The straight list starts with an empty entry and is sorted by name: S1 comes before
            // S2 although S2 was added first.
            Assert.Equal(new[] { string.Empty, "S1", "S2" }, map.Shapes.Select(s => s.Name));
            Assert.Equal(new[] { "T1" }, map.Stirrups.Skip(1).Select(s => s.Name));
            map.Shape = map.Shapes[2];
            // The closing command is expected to save Shape, since a new map reads back S2.
            map.OnClosingCommand.Execute(null);
            var read = new ShapeMap(directory, host.Document);

            Assert.True(read.Read());
            Assert.Equal("S2", read.Shape.Name);
            // Deleted only when every assertion passed, as there is no finally block.
            Directory.Delete(Path.Combine(Constants.UserDataDirectory, directory), true);
        }

        [Fact]
        public void RebarBarTypeIsFoundByNameOrDiameterAndCreatedWhenMissing()
        {
            var host = new Host();
            host.Add(new RebarBarType { Name = "A16", BarDiameter = 16.0.MmToFt() });
            host.Add(new RebarBarType { Name = "A12", BarDiameter = 12.0.MmToFt() });
            var wrapper = new RebarBarTypeWrapper();

            // A known name wins: A16 is taken with 16 mm, not the 8 in the XML.
            wrapper.SetFromXElement(XElement.Parse("<x><RebarBarTypeName>A16</RebarBarTypeName><NominalDiameterMm>8</NominalDiameterMm></x>"));
            var byName = (wrapper.RebarBarTypeName, wrapper.NominalDiameterMm);
            // An unknown name falls back to the type of the same diameter, A12.
            wrapper.SetFromXElement(XElement.Parse("<x><RebarBarTypeName>B</RebarBarTypeName><NominalDiameterMm>12</NominalDiameterMm></x>"));
            var byDiameter = (wrapper.RebarBarTypeName, wrapper.NominalDiameterMm);
            // With no name and no matching diameter, the expected result keeps A12 from the call
            // before and takes 20 mm.
            wrapper.SetFromXElement(XElement.Parse("<x><NominalDiameterMm>20</NominalDiameterMm></x>"));
            RebarBarType created;
            using (var transaction = new Transaction(host.Document, "type"))
            {
                transaction.Start();
                // A name that matches no type and a diameter no type has make GetRebarBarType
                // create one, inside the transaction.
                created = new RebarBarTypeWrapper("none", 20).GetRebarBarType();
                transaction.Commit();
            }

            Assert.Equal(("A16", 16.0), byName);
            Assert.Equal(("A12", 12.0), byDiameter);
            Assert.Equal(("A12", 20.0), (wrapper.RebarBarTypeName, wrapper.NominalDiameterMm));
            Assert.Equal(20, RebarUtils.GetNominalDiameterInMm(created));
            // RebarTypeService.Instance is shared, so its cached names list the type created here
            // after the sorted A12 and A16.
            Assert.Equal(new[] { "A12", "A16", created.Name }, RenbeRia.Services.RebarTypeService.Instance.CachedRebarBarTypeNames);
        }

        [Fact]
        public void RebarBarTypeListsFollowTheChosenTypeAndAreKeptByACopy()
        {
            var host = new Host();
            host.Add(new RebarBarType { Name = "A16", BarDiameter = 16.0.MmToFt() });
            var wrapper = new RebarBarTypeWrapper();
            wrapper.SetCreationNominalDiameters(new[] { 10.0, 12.0 });
            wrapper.SetRebarBarTypeNames(new[] { "A16" });
            wrapper.RebarBarTypeName = "A16";
            var shown = new System.Collections.Generic.List<double>();
            wrapper.PropertyChanged += (_, e) =>
            {
                // Records the list each time NominalDiameters is announced, so shown is the list
                // seen after the change.
                if (e.PropertyName == nameof(wrapper.NominalDiameters))
                    shown = wrapper.NominalDiameters;
            };

            // The first name is not A16, so the switch is expected to show the creation diameters
            // 10 and 12.
            wrapper.RebarBarTypeName = wrapper.RebarBarTypeNames[0];
            Assert.Equal(new[] { 10.0, 12.0 }, shown);
            // Copying its own clone back must keep the names list, whose entries after the first
            // are still A16.
            wrapper.SetFrom(wrapper.Clone());
            Assert.Equal(new[] { "A16" }, wrapper.RebarBarTypeNames.Skip(1));
            var copy = wrapper.Clone();
            copy.TrySet("unknown", 12);
            Assert.Equal(12.0, copy.NominalDiameterMm);
        }

        [Fact]
        public void ConditionsAndCategoriesReadBackTheirXml()
        {
            var group = new EqualityParameterValue { IsGroup = true };
            group.SubConditions.Add(new EqualityParameterValue { Name = "Width", EqualityType = ParameterEqualityType.MoreOrEqual, StringValues = "100,200" });
            group.SubConditions.Add(new EqualityParameterValue { Name = "Mark", EqualityType = ParameterEqualityType.Absence });
            var category = new RevitBuiltInCategory(BuiltInCategory.OST_Doors);

            var read = new EqualityParameterValue();
            read.SetFromXElement(group.GetAsXElement());

            Assert.True(read.IsGroup);
            Assert.Equal(group.UniqName, read.UniqName);
            Assert.Equal(new[] { "100", "200" }, read.SubConditions[0].Values);
            // The category is written under SourceBuiltInCategory as the enum name.
            Assert.Equal("OST_Doors", category.GetAsXElement().Element("SourceBuiltInCategory").Value);
            // A cloned new item keeps InstanceParameters null rather than an empty list.
            Assert.Null(new CategoryParameterNamesItem().Clone().InstanceParameters);
        }

        /// <summary>
        /// A map of one straight-bar shape and the stirrup shapes, as a plugin derives it
        /// </summary>
        private class ShapeMap : BaseRebarShapeMap
        {
            public ShapeMap(string directory, Document doc)
                : base(directory, doc)
            {
                // The base constructor has already run with the document when these lists are
                // built; Shape then starts at the first straight entry.
                Shapes = GetRebarShapeHolders(RebarNamedShape.Straight);
                Stirrups = GetRebarShapeHolders(RebarNamedShape.Stirrup);
                Shape = Shapes.First();
            }

            public System.Collections.Generic.List<RebarShapeHolder> Shapes { get; }

            public System.Collections.Generic.List<RebarShapeHolder> Stirrups { get; }

            public RebarShapeHolder Shape { get; set; }

            public bool Read() => Load();

            protected override void ResetToAutoValues() => Shape = Shapes.First();

            /// <summary>
            /// Only the chosen straight shape's name is saved, under the Straight element.
            /// </summary>
            protected override void Save() => SaveAsXElement(x => x.SetElementValue("Straight", Shape.Name));

            protected override bool Load()
            {
                var x = LoadAsXElement();
                // Null when nothing was saved; returning false leaves Shape as the constructor set
                // it.
                if (x == null)
                    return false;
                Shape = GetSavedRebarShapeHolder(Shapes, x.Element("Straight"));
                return true;
            }
        }
    }
}
