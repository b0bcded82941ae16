// Stands in for NEST 6's mapping attributes and geo point (NEST 6 is not served here): the types src/ names.
using System;

namespace Nest
{
    public class TextAttribute : Attribute
    {
    }

    public class NumberAttribute : Attribute
    {
    }

    public class DateAttribute : Attribute
    {
    }

    public class GeoPointAttribute : Attribute
    {
    }

    public class GeoLocation
    {
    }
}
