/*
 * Sets an integer variant on the implementing object.
 */
using UnityEngine;

namespace SongsOfConquest.Client
{
    public interface IVariantController
    {
        void SetVariant(int variant);
    }
}
