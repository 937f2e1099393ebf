// Stand-in of namespaces the game imports and never uses (Outline Effect cakeslice, DeadMosquito Android Goodies, Evvatro, SA.Common.Data, UnityEditor): empty.
namespace cakeslice
{
	internal class Placeholder
	{
	}
}

namespace DeadMosquito.Tools
{
	internal class Placeholder
	{
	}
}

namespace DeadMosquito.Extensions
{
	internal class Placeholder
	{
	}
}

namespace Evvatro
{
	internal class Placeholder
	{
	}
}

namespace SA.Common.Data
{
	internal class Placeholder
	{
	}
}

namespace UnityEditor
{
	internal class Placeholder
	{
	}
}
