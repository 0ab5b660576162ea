using System;
using System.Linq;
using NUnit.Framework;
using quasanix.purifier_api;

namespace PurifierApi.Tests
{
    // Profile data as quantitation reads it: traces of (x, y) points, normalised to unit area.
    [TestFixture]
    public class ProfileDataTests
    {
        [Test]
        public void Trace_NormalisedOnItsFirstInitialisation()
        {
            var trace = new PurifierXYTrace();
            trace.Init(new[] { Tuple.Create(10.0, 0.0), Tuple.Create(11.0, 2.0), Tuple.Create(12.0, 0.0) }, 10.0, true);

            CollectionAssert.AreEqual(new[] { 0.0, 1.0, 2.0 }, trace.Select(p => p.Item1));
            CollectionAssert.AreEqual(new[] { 0.0, 1.0, 0.0 }, trace.Select(p => p.Item2));
            Assert.AreEqual(1.0, trace.SumSquare);
        }
    }
}
