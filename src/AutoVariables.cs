/*
 * Builds the text by interpolating the multiline format with the variables' values. In edit mode
 * Update reloads test variables and refreshes every frame, so the preview stays current.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AutoVariables : TextSetter
{
	[SerializeField]
	[Multiline]
	protected string format;

	protected override void Refresh()
	{
		base.Refresh();

		if (variables == null)
			return;
		
		text = Localisation.instance.Interpolate(format, variables.variables);
	}
	
	private void Update()
	{
		if (!Application.isPlaying)
		{
			EditorRefresh();
		}
	}

	protected void EditorRefresh()
	{
		if (variables != null)
			variables.LoadFromTest();

		Refresh();
	}
}
