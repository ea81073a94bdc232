/*
 * Combat event kinds: action enter and exit, hurt start and end, hit frames.
 */
namespace MelroLix.ARpg.Engine
{
	public enum ECOMBAT_TYPE
	{
		E_ACTIONENTER = 0,
		E_ACTIONEXIT = 1,
		E_HURTSTART = 2,
		E_HURTEND = 3,
		E_HITFRAMESTART = 4,
		E_HITFRAMEEND = 5,
	}
}
