/*
 * Pairs a test name with a delegate that creates a Test.
 */
using System;

namespace Box2D.XNA.TestBed.Framework
{
    public struct TestEntry
    {
        public string name;
        public Func<Test> createFcn;
    }
}
