/*
 * Holds a list of paths and passes point queries to whichever path is active. If none has been
 * chosen, the first read of ActivePath picks one at random and keeps it.
 */
using Babies.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Babies.Diaper
{
    public class PathController : MonoBehaviour
    {
        [SerializeField]
        public List<Path> Paths;

        private Path m_Path;

        public Path ActivePath
        {
            get { m_Path = m_Path ?? GetRandomPath(); return m_Path; }
            set { m_Path = value; }
        }

        public Path GetRandomPath()
        {
            // The int overload excludes the upper bound, so any index from 0 to Count-1 can be
            // chosen.
            return Paths[Random.Range(0, Paths.Count)];
        }

        public void SetActivePath(string pathName)
        {
            foreach (var path in Paths) {
                if (path.name == pathName) {
                    ActivePath = path;
                    return;
                }
            }
            Debug.Log("Could not find path {" + pathName + "} in PathController.");
        }

        /// <summary>
        /// If no name matches, SetActivePath only logs, so this returns the path that was already
        /// active, or one picked at random if none was set.
        /// </summary>
        public Path GetActivePath(string pathName)
        {
            SetActivePath(pathName);
            if (ActivePath != null) {
                return ActivePath;
            }
            else {
                return null;
            }
        }

        public Vector2 PathPoint(float t)
        {
            return ActivePath.PathPoint(t);
        }
    }
}
