// Namespaces that some files import and nothing here fills
namespace Brimerel.MIP.Reader.ResultDataStructures.Worklist
{
}

namespace Brimerel.MIP.Reader.ResultDataStructures.Kinetic
{
}

namespace Brimerel.MIP.Reader.ResultDataStructures.Kinetic.PlateLevel
{
}

namespace Brimerel.MIP.Reader.ResultDataStructures.UberAssay
{
}

namespace Brimerel.MIP.Reader.ResultDataStructures.UberAssay.ReadLevel
{
}

namespace Brimerel.MIP.Reader.Calculations.Extensions
{
}
