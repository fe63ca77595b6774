/*
 * Stores radio aids on the map and finds them by identifier.
 */
using Garvelix.Mapping.Managers;
using System.Collections.Generic;

namespace Garvelix.Aviation.Managers
{
    public class RadioAidManager : PositionEntityManager<RadioAid>
    {
        public RadioAidManager(MapDataManager entityLoader) : base(entityLoader) { }

        /// <summary>
        /// Linear scan with exact, case-sensitive string equality; returns every match, or an empty
        /// list when none matches.
        /// </summary>
        public IList<RadioAid> Find(string identifier)
        {
            List<RadioAid> result = new List<RadioAid>();

            foreach (RadioAid entity in this)
            {
                if (entity.Identifier == identifier)
                {
                    result.Add(entity);
                }
            }

            return result;
        }
    }
}
