/*
 * Grid overlay renderer contract: a Render call plus disposal through IDisposable.
 */
using System;

namespace Fennelia.Cartography.Grid
{
    public interface ICartographyGridRenderer : IDisposable
    {
        void Render();
    }
}
