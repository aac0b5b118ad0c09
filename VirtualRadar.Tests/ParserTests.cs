/*
 * Checks that the outline parser turns text into a named outline with a type and point sets, and
 * that it rejects unknown types and malformed points with a FormatException.
 */
using System;
using System.Drawing;
using System.Linq;
using Microsoft.Practices.Unity;
using VirtualRadar.Interface.BaseStation;
using VirtualRadar.Library;
using Xunit;

namespace VirtualRadar.Tests
{
    public class ParserTests
    {
        private IBaseStationOutlineParser _Parser = IocContainer.Container.Resolve<IBaseStationOutlineParser>();

        [Fact]
        public void Parse_reads_type_and_sets_skipping_comments_blanks_and_empty_sets()
        {
            // Lines starting with ';' and blank lines are skipped, and $TYPE=2 sets the type.
            // Points split on a comma or tab with spaces trimmed, so 6e1 reads as 60. Each braced
            // line starts a new set, and the empty {first} set is dropped.
            var outline = _Parser.Parse("Coast", "; a comment\n\n$TYPE=2\n1.5,-2\n3\t4\n{first}\n{second}\n  5 , 6e1  \n");

            Assert.Equal("Coast", outline.Name);
            Assert.Equal(BaseStationOutlineType.MarkerImage, outline.Type);
            Assert.Equal(2, outline.Points.Count);
            Assert.Equal(new[] { new PointF(1.5f, -2f), new PointF(3f, 4f) }, outline.Points[0].ToArray());
            Assert.Equal(new[] { new PointF(5f, 60f) }, outline.Points[1].ToArray());
        }

        [Theory]
        [InlineData("$TYPE=4\n1,2")]
        [InlineData("$TYPE=x\n1,2")]
        [InlineData("1,2\n3")]
        [InlineData("1,y")]
        public void Parse_throws_FormatException_for_an_unknown_type_or_a_bad_point(string text)
        {
            Assert.Throws<FormatException>(() => _Parser.Parse("Bad", text));
        }
    }
}
