/*
 * Tracing interface: Register returns an int id, which BeginTrace and EndTrace then take.
 */
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA.TestBed.Framework
{
    public interface IEventTrace
    {
        int Register(String label, Color color);

        void BeginTrace(int eventID);

        void EndTrace(int eventID);
        void ResetFrame();
    }
}
