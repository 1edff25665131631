/*
 * Maps level numbers to a module's display name and to the level's position within that module,
 * using a fixed table built in the constructor. The name and lab-number lookups index the
 * dictionary directly. The sequence lookup instead counts how many keys the dictionary enumerates
 * before reaching the requested level.
 */
using System.Collections.Generic;

namespace Beltato
{
    public class LevelToModuleTranslator : ILevelToModuleTranslator
    {
        private readonly Dictionary<int, ModuleLevelDisplay> _dictDisplayLevel;

        public string GetExperimentModuleNameByLevel(int p_level)
        {
            // A level missing from the table, such as 1 or 15, throws KeyNotFoundException here
            // and in the lab-number lookup.
            return _dictDisplayLevel[p_level].moduleDisplay;
        }

        public int GetExperimentModuleLabNumberByLevel(int p_level)
        {
            // Returns the position within the module, not the level itself: level 14 gives 3 and
            // level 10 gives 4.
            return _dictDisplayLevel[p_level].level;
        }

        /// <summary>
        /// Counts the keys enumerated before a match. With insertion-order enumeration, level 14
        /// gives 8. A level that is not in the table never matches, so the result is the key count,
        /// 13.
        /// </summary>
        public int GetExperimentModuleSequenceByLevel(int p_level)
        {
            var count = 0;
            foreach (var key in this._dictDisplayLevel.Keys)
            {
                if (p_level == key)
                {
                    break;
                }
                count++;
            }

            return count;
        }
        
        public LevelToModuleTranslator()
        {
            Dictionary<int, ModuleLevelDisplay> dictDisplayLevel = new Dictionary<int, ModuleLevelDisplay>();
            dictDisplayLevel.Add(2, new ModuleLevelDisplay("Portfolios & Trading", 1));
            dictDisplayLevel.Add(3, new ModuleLevelDisplay("Portfolios & Trading", 2));
            dictDisplayLevel.Add(4, new ModuleLevelDisplay("Passive Investing", 1));
            dictDisplayLevel.Add(5, new ModuleLevelDisplay("Passive Investing", 2));
            dictDisplayLevel.Add(6, new ModuleLevelDisplay("Passive Investing", 3));
            dictDisplayLevel.Add(7, new ModuleLevelDisplay("Passive Investing", 4));
            dictDisplayLevel.Add(8, new ModuleLevelDisplay("Active Management", 1));
            dictDisplayLevel.Add(9, new ModuleLevelDisplay("Active Management", 2));
            // Level 14 is inserted between 9 and 10 so that it sits third in Active Management.
            // Both its lab number and its enumeration slot depend on this placement.
            dictDisplayLevel.Add(14, new ModuleLevelDisplay("Active Management", 3));
            dictDisplayLevel.Add(10, new ModuleLevelDisplay("Active Management", 4));
            dictDisplayLevel.Add(11, new ModuleLevelDisplay("Active Management", 5));
            dictDisplayLevel.Add(12, new ModuleLevelDisplay("Active Management", 6));
            dictDisplayLevel.Add(13, new ModuleLevelDisplay("Active Management", 7));

            _dictDisplayLevel = dictDisplayLevel;
        }

        /// <summary>
        /// Pairs a module display name with a one-based position inside that module.
        /// </summary>
        private readonly struct ModuleLevelDisplay
        {
            public readonly string moduleDisplay;
            public readonly int level;

            public ModuleLevelDisplay(string p_module, int p_level)
            {
                this.moduleDisplay = p_module;
                this.level = p_level;
            }
        }
    }
}
