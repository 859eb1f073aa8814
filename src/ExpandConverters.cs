/*
 * Empty ExpandableObjectConverter subclasses, one name per group of settings; any of them, given
 * to a property through a TypeConverter attribute, makes a property grid show that property's
 * sub-properties.
 */
using System.ComponentModel;

namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// 属性表中可展开的设置项
    /// </summary>
    public class DefectAbsExpandInfo : ExpandableObjectConverter { }

    public class DefectRelExpandInfo : ExpandableObjectConverter { }

    public class FFTDetectInfoConverter : ExpandableObjectConverter { }

    public class ParticleExpandInfo : ExpandableObjectConverter { }

    public class FeatureExpandInfo : ExpandableObjectConverter { }

    public class LanInfoConverter : ExpandableObjectConverter { }
}
