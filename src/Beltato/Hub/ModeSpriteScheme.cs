/*
 * Holds one sprite for each of the three modes under a scheme ID, in the same learn, simulate and
 * manage shape that the generic service reads.
 */
using System;
using UnityEngine;

namespace Beltato.Hub
{
    [Serializable]
    public struct ModeSpriteScheme : IModeSkinScheme<SpriteSchemeID, Sprite>
    {
        [SerializeField] private SpriteSchemeID _schemeID;
        [SerializeField] private Sprite _learnColor;
        [SerializeField] private Sprite _simulateColor;
        [SerializeField] private Sprite _manageColor;

        public SpriteSchemeID schemeID => _schemeID;
        public Sprite learnColor => _learnColor;
        public Sprite simulateColor => _simulateColor;
        public Sprite manageColor => _manageColor;
    }
}
