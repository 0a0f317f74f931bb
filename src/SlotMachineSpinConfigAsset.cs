/*
 * Stores a spin config plus its overrides as an asset creatable from Unity's Create menu.
 */
using UnityEngine;

[CreateAssetMenu]
public class SlotMachineSpinConfigAsset : ScriptableObject
{
	public SlotMachineSpinConfig _config = new SlotMachineSpinConfig();

	public SlotMachineSpinConfigOverrides _overrides = new SlotMachineSpinConfigOverrides();
}
