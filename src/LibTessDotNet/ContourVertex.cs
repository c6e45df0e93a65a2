/*
 * Pairs a 3D position with an arbitrary attached object, and prints the two as "position, data".
 */
using System;

namespace LibTessDotNet {
    public struct ContourVertex
    {
        public Vec3 Position;
        public Object Data;

        public override string ToString()
        {
            return string.Format("{0}, {1}", Position, Data);
        }
    }
}
