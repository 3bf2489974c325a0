/*
 * Game object context that collects its installers from its own hierarchy each time it runs.
 */
using System.Collections.Generic;
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    public class MenuContext : GameObjectContext
    {
        protected override void RunInternal()
        {
            var list = new List<MonoInstaller>();

            FindMonoInstallersRecursively(list, transform);

            // Replaces any installers assigned in the inspector with the collected list before the
            // base run installs them.
            Installers = list;

            base.RunInternal();
        }

        /// <summary>
        /// Walks depth-first from transform; below the starting level, a child with its own
        /// RunnableContext is skipped together with its subtree, so nested contexts keep their
        /// installers.
        /// </summary>
        public static void FindMonoInstallersRecursively(List<MonoInstaller> list, Transform transform, bool stopIfContextIsFound = false)
        {
            if (transform == null)
            {
                return;
            }

            if (stopIfContextIsFound && transform.GetComponent<RunnableContext>() != null)
            {
                return;
            }

            list.AddRange(transform.GetComponents<MonoInstaller>());

            for (var i = 0; i < transform.childCount; i++)
            {
                FindMonoInstallersRecursively(list, transform.GetChild(i), true);
            }
        }
    }
}
