/*
 * Checks Line.Intersects on crossing segments, parallel segments, and segments whose lines meet
 * beyond their ends, using both the overload with an out point and the one without.
 */
using OpenTK;
using Xunit;

namespace PrettyCurves.Tests
{
    public class LineTests
    {
        static Line L(float x1, float y1, float x2, float y2)
        {
            return new Line(new Vector2(x1, y1), new Vector2(x2, y2));
        }

        [Fact]
        public void CrossingSegmentsGiveTheirPoint()
        {
            Vector2 point;
            Assert.True(Line.Intersects(L(0, 0, 2, 0), L(1, -1, 1, 1), out point));
            Assert.Equal(new Vector2(1, 0), point);
            Assert.True(Line.Intersects(L(0, 0, 2, 0), L(1, -1, 1, 1)));
        }

        [Fact]
        public void ParallelSegmentsNeverCross()
        {
            Assert.False(Line.Intersects(L(0, 0, 2, 0), L(0, 1, 2, 1)));
        }

        [Fact]
        public void SegmentsWhoseLinesMeetOutsideThemDoNotCross()
        {
            Vector2 point;
            Assert.False(Line.Intersects(L(0, 0, 2, 0), L(3, -1, 3, 1), out point));
            // The second segment lies wholly above the first, so the lines meet at (1, 0), outside
            // it.
            Assert.False(Line.Intersects(L(0, 0, 2, 0), L(1, 1, 1, 2), out point));
        }
    }
}
