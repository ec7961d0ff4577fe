// Stands in for the C++ runtime start-up members that only Platform's Module1 glue names (MSVC CRT /
// msvcmrt: start-up flags, the domain helpers, the exit list). Nothing calls that glue in a
// managed build; these only let it compile.

internal unsafe partial class Module1
{
	internal static bool aq, at, ar, bc;
	internal static int au;
	internal static delegate*<void>* bk, bj;
	internal static uint bi;

	internal static bool bs()
	{
		return false;
	}

	internal static bool bt()
	{
		return false;
	}

	internal static bool cz()
	{
		return System.AppDomain.CurrentDomain.IsDefaultAppDomain();
	}

	internal static void cy()
	{
	}

	internal static void bw()
	{
	}

	internal static void co()
	{
	}

	internal static void cl( global::b.LanguageSupport* languageSupport )
	{
	}

	internal static void dl( global::b.i* box, object value )
	{
	}

	internal static void dd()
	{
	}
}
