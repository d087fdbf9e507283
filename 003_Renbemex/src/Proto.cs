/// <summary>
/// The namespace of the game's protocol types; Recharge and ExUIMenuGroups name it and use none
/// of them.
/// </summary>
namespace Proto
{
}
