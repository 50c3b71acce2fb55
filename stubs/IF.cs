// Stand-in for the "IF" library that LocalPlayerTool.cs imports (IF, IF.Audio) but does not use: empty namespaces.

namespace IF
{
	// Only here so that the namespace exists.
	internal class Placeholder
	{
	}
}

namespace IF.Audio
{
	// Only here so that the namespace exists.
	internal class Placeholder
	{
	}
}
