using UnityEngine;

namespace SongsOfConquest.Client.View
{
    //Ignore for ObjectRaycaster
    public class ObjectRaycasterIgnoreBehavior : MonoBehaviour
    {
        
    }
}
