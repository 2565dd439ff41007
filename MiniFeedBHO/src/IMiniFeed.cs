/*
 * Declares an empty COM-visible interface identified by a fixed Guid.
 */
using System.Runtime.InteropServices;

namespace MiniFeedBHO
{
    [ComVisible(true)]
    [Guid("5B0C8E5A-7A3D-4F21-9C6E-2D4B8A1F3E07")]
    public interface IMiniFeed
    {
    }
}
