/*
 * Defines an exception type whose constructor writes the description to the console and then
 * throws a plain Exception carrying that description.
 */
using System;

namespace ElbeRen.Geometry.Clipper
{
    class ClipperException : Exception
    {
        private string m_description;
        public ClipperException(string description)
        {
            m_description = description;
            System.Console.WriteLine(m_description);
            throw new Exception(m_description);
        }
    } //class ClipperException
}
