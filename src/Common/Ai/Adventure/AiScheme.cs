/*
 * Serializable list of AiSchemeEntry values for IAiScheme; Entries returns the stored list itself,
 * so edits change the scheme.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [Serializable]
    public class AiScheme : IAiScheme
    {
        [SerializeField] 
        private List<AiSchemeEntry> _entries = new List<AiSchemeEntry>();

        public List<AiSchemeEntry> Entries => _entries;
    }
}
