/*
 * Keeps a TextSetter's text in step with the localisation system, from either a lowercased tag or
 * a composite string. The two setters keep those fields mutually exclusive. Initialise subscribes
 * to localisationChanged and Cleanup unsubscribes, so a language change re-runs Localise. In edit
 * mode, Update checks the tag's validity and reloads test variables every frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AutoLocalise : TextSetter
{
	private bool setup = false;
	public bool ignoreLocalisation = false;

	[HideInInspector][SerializeField] private string _tag;
	[HideInInspector][SerializeField] private string _composite;

	public bool valid { get; protected set; }

	public string tag
	{
		get { return _tag; }
		set
		{
			if (value == null)
				return;

			_tag = value.ToLowerInvariant();
			_composite = null;
			Localise();
		}
	}

	public string composite
	{
		get { return _composite; }
		set
		{
			_composite = value;
			_tag = null;
			Localise();
		}
	}
	

	protected override void Initialise()
	{
		base.Initialise();
		// Removing before adding stops a repeated Initialise from subscribing Localise twice.
		Localisation.instance.localisationChanged -= Localise;
		Localisation.instance.localisationChanged += Localise;
	}

	protected override void Cleanup()
	{
		base.Cleanup();
		Localisation.instance.localisationChanged -= Localise;
	}

	// Private Methods
	void Update()
	{
		if (!Application.isPlaying)
		{
			EditorRefresh();
		}
	}

	protected override void Refresh()
	{
		if (!Application.isPlaying)
			return;

		base.Refresh();

		Localise();
	}

	protected void EditorRefresh()
	{
		valid = Localisation.instance.IsValidPath(tag);

		if (variables != null)
			variables.LoadFromTest();

		Localise();
	}
	
	protected void Localise()
	{
		if (ignoreLocalisation)
		{
			return;
		}
		
		var variablesDictionary = variables != null ? variables.variables : null;

		if (!string.IsNullOrEmpty(composite))
		{
			text = Localisation.instance.Interpolate(composite, variablesDictionary);
			return;
		}

		// An empty tag or "[dynamic]" means the text is set elsewhere at runtime, and in play mode
		// the placeholder shows that it was never set. The tag is lowercased here because a
		// serialized value may not have passed through the setter.
		if (string.IsNullOrEmpty(tag) || tag.ToLowerInvariant() == "[dynamic]")
		{
			if (UnityEngine.Application.isPlaying)
			{
				text = "[DYNAMIC, UNSET]";
			}
			return;
		}

		if (tag.ToLowerInvariant() == "empty")
		{
			text = "";
			return;
		}
		
		text = Localisation.instance.Localise(tag, variablesDictionary);
	}
}
