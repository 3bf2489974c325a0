/*
 * Serializable holder of one map path per difficulty, each wrapped in an entry object and exposed
 * read-only through interfaces. The constructor stores entries as given, so an entry may be null
 * or hold an empty string. CampaignMapExtensions treats both of these as a missing difficulty.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Campaign
{
    [Serializable]
    public class CampaignMapPath : ICampaignMapPath
    {
        [SerializeField]
        private CampaignMapPathEntry _easy;

        [SerializeField]
        private CampaignMapPathEntry _medium;

        [SerializeField]
        private CampaignMapPathEntry _hard;
        
        public CampaignMapPath(CampaignMapPathEntry easy, CampaignMapPathEntry medium, CampaignMapPathEntry hard)
        {
            _easy   = easy;
            _medium = medium;
            _hard   = hard;
        }
        
        public ICampaignMapPathEntry easy   => _easy;
        public ICampaignMapPathEntry medium => _medium;
        public ICampaignMapPathEntry hard   => _hard;
    }

    [Serializable]
    public class CampaignMapPathEntry : ICampaignMapPathEntry
    {
        [SerializeField]
        private string _path;

        public CampaignMapPathEntry(string path)
        {
            _path = path;
        }

        public string path => _path;
    }
}
