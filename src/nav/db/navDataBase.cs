/*
 * Keeps nodes, edges and paths in string-keyed dictionaries, with typed lists that wrap raw route
 * entities into nav objects and store them under the entity id as text. Lookups try the exact key
 * first. The node and edge lists then scan every item for a matching numeric entity id, and the
 * path list compares id text. Rename moves an entry to a new key and keeps the entry's id and its
 * game object's name in step.
 */
using System.Collections.Generic;

namespace nav.db
{
    /// <summary>
    /// String-keyed store for nodes, edges or paths. Duplicate keys are refused, and Add returns
    /// false for them.
    /// </summary>
    public class dbNavModule<TBASE, TENTITY>
        where TBASE : navCommon<TENTITY>
    {
        /// <summary>
        /// Keys are usually entity ids as text, but Rename and the string Add overload can store
        /// any other key.
        /// </summary>
        private Dictionary<string, TBASE> cache = new Dictionary<string, TBASE>();

        public int Count() { return this.cache.Count; }
        public virtual TBASE Get(string id)
        {
            TBASE ret = null;
            // A missing key gives null rather than throwing, though a null id still throws from
            // the dictionary.
            if (this.cache.TryGetValue(id, out ret))
            {
                return ret;
            }
            return null;
        }

        public TBASE Get(int id)
        {
            // The integer becomes its decimal text, so 42 becomes "42", and goes through the
            // virtual Get, so subclass fallbacks still apply.
            return this.Get(id.ToString());
        }

        /// <summary>
        /// This is a live view of the dictionary, so adding or deleting while iterating it throws.
        /// </summary>
        public Dictionary<string, TBASE>.ValueCollection GetAllItems() { return this.cache.Values; }

        public virtual bool Add(string key, TBASE value)
        {
            if (this.cache.ContainsKey(key) == false)
            {
                this.cache.Add(key, value);
                return true;
            }
            return false;
        }

        public virtual bool Delete(string id)
        {
            if (this.cache.ContainsKey(id))
            {
                this.cache.Remove(id);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throws if new_id already exists; the Add runs before the Remove, so the old key stays on
        /// failure.
        /// </summary>
        public void Rename(string id, string new_id)
        {
            // An unknown id is ignored without error.
            if (this.cache.ContainsKey(id))
            {
                TBASE entry = this.cache[id];
                this.cache.Add(new_id, entry);
                this.cache.Remove(id);
                // The entry's own id is updated so that it keeps matching its new key.
                entry.id = new_id;

                if (entry.gameObject != null)
                {
                    entry.gameObject.name = new_id;
                }
            }
        }
    }

    public class navNodeList : dbNavModule<navNode, _entityRouteNode>
    {
        public bool Add(_entityRouteNode entity)
        {
            var node = new navNode(entity.id.ToString(), entity);
            // Entity id 7 is stored under "7", and a second entity with id 7 is refused.
            return base.Add(node.id, node);
        }

        /// <summary>
        /// Falls back to a linear scan on the entity's numeric id, so both the key and the numeric
        /// id resolve.
        /// </summary>
        public override navNode Get(string id)
        {
            var node = base.Get(id);
            if (node == null)
            {
                int numericId = 0;
                // Non-numeric ids skip the scan and return null.
                if (int.TryParse(id, out numericId))
                {
                    // The scan is linear in the list size, and the first match wins if several
                    // nodes share a numeric id.
                    foreach (var item in this.GetAllItems())
                    {
                        if (item.cache.id == numericId)
                        {
                            node = item;
                            break;
                        }
                    }
                }
            }
            return node;
        }
    }

    public class navEdgeList : dbNavModule<navEdge, _entityRouteLink>
    {
        public bool Add(_entityRouteLink entity)
        {
            var edge = new navEdge(entity.id.ToString(), entity);
            return base.Add(edge.id, edge);
        }

        public override navEdge Get(string id)
        {
            var edge = base.Get(id);
            if (edge == null)
            {
                int numericId = 0;
                // This is the same numeric fallback as for nodes, and it also returns null for
                // non-numeric ids.
                if (int.TryParse(id, out numericId))
                {
                    foreach (var item in this.GetAllItems())
                    {
                        if (item.cache.id == numericId)
                        {
                            edge = item;
                            break;
                        }
                    }
                }
            }
            return edge;
        }
    }

    public class navPathList : dbNavModule<navPath, _entityRoutePath>
    {
        public bool Add(_entityRoutePath entity)
        {
            var path = new navPath(entity.id.ToString(), entity);
            return base.Add(path.id, path);
        }

        public bool Add(string id, string viewName)
        {
            // The caller's id is used as the key unchanged, so exact lookups of it hit the
            // dictionary directly.
            var path = new navPath(id, viewName, null);
            return base.Add(path.id, path);
        }

        /// <summary>
        /// Unlike nodes and edges, the fallback compares id strings, so non-numeric ids are also
        /// scanned.
        /// </summary>
        public override navPath Get(string id)
        {
            var path = base.Get(id);
            if (path == null)
            {
                foreach (var item in this.GetAllItems())
                {
                    // For example, a key "12" that is not in the dictionary still matches a path
                    // whose entity id is 12.
                    if (item.cache.id.ToString() == id)
                    {
                        path = item;
                        break;
                    }
                }
            }
            return path;
        }
    }
}
