/*
 * Three named values choosing AI, player or multiplayer-playable character control.
 */
namespace MissionEditor
{
	public enum CharacterControlMode
	{
		AI,
		Player,
		MultiplayerPlayable
	}
}
