/*
 * Builds resolution choices from the display's modes: one per size, largest area first; windowed
 * choices keep sizes strictly smaller than the display, or all of them if none are.
 */
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Utilities
{
    /// <summary>
    /// The display's resolutions, largest first and one entry per size.
    /// </summary>
    public class ResolutionRetriever : IResolutionRetriever
    {
        public Resolution[] FullscreenResolutions()
        {
            // Each size keeps its highest refresh rate; equal areas, such as 1920x1080 and
            // 1080x1920, put the wider first.
            return Screen.resolutions
                .GroupBy(r => (r.width, r.height))
                .Select(g => g.OrderByDescending(r => r.refreshRateRatio.value).First())
                .OrderByDescending(r => r.width * r.height)
                .ThenByDescending(r => r.width)
                .ToArray();
        }

        public Resolution[] WindowedResolutions()
        {
            var all = FullscreenResolutions();
            var display = Screen.currentResolution;
            var fitting = all.Where(r => r.width < display.width && r.height < display.height).ToArray();
            return fitting.Length > 0 ? fitting : all;
        }
    }
}
