/*
 * Holds one position's result: big and position indexes, a title, defect and particle lists that
 * start empty so items can be added at once, and an AI result that starts at its type's default.
 */
using System.Collections.Generic;

namespace Sense.Algorithm.Silicon
{
    public class BigResult
    {
        public int BigIndex { get; set; }
        public int PosIndex { get; set; }
        public string Title { get; set; }
        public List<DefectResult> DefectLst { get; set; } = new List<DefectResult>();

        private AIResult aiDefectLst = default;
        public AIResult AIDefectLst { get => aiDefectLst; set => aiDefectLst = value; }
        public List<ParticleResult> ParticleLst { get; set; } = new List<ParticleResult>();
    }
}
