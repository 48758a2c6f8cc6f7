/*
 * Exposes the held entityMember through a get-only property.
 */
namespace Earth.PartyUI.EquipMainUIView
{
	public interface IEntityMemberHolder
	{
		entityMember member {get;}
	}
}
