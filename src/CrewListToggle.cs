/*
 * Drives one crew row in a list: it wraps a UI Toggle and click events, fills in the portrait,
 * name, status, skill and retirement texts, and pushes state flags into an Animator. A caller
 * fills the row through the setter properties and then calls Setup to bind its click and
 * double-click handlers. isAstronaut decides which of two groups of three skill displays is
 * visible. Most wrappers skip their work when the component they use is unassigned, but the
 * portrait, status, isAstronaut and skill setters assume their references are set.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;

public class CrewListToggle : MonoBehaviour {
    [SerializeField] private Toggle toggle = null;
    [SerializeField] private UIOnClicks clicks = null;

    [SerializeField] private Animator _animator = null;

    [SerializeField] private Image portraitImage = null;
    [SerializeField] private TextSetter nameTextSetter = null;
    [SerializeField] private TextSetter statusTextSetter = null;

    [SerializeField] private Button _recruitButton = null;

    [Header ("Skill GameObjects")]
    [SerializeField] private GameObject pilotingSkillGameObject = null;
    [SerializeField] private GameObject mechanicSkillGameObject = null;
    [SerializeField] private GameObject missionSkillGameObject = null;

    [SerializeField] private GameObject scienceSkillGameObject = null;
    [SerializeField] private GameObject engineerSkillGameObject = null;
    [SerializeField] private GameObject prSkillGameObject = null;

    [Header ("Skill TextSetters")]
    [SerializeField] private TextSetter pilotingSkillTextSetter = null;
    [SerializeField] private TextSetter mechanicSkillTextSetter = null;
    [SerializeField] private TextSetter missionSkillTextSetter = null;

    [SerializeField] private TextSetter scienceSkillTextSetter = null;
    [SerializeField] private TextSetter engineerSkillTextSetter = null;
    [SerializeField] private TextSetter prSkillTextSetter = null;

    [Header ("Retirement")]
    [SerializeField] private GameObject retirementObject = null;
    [SerializeField] private AutoLocalise retirementAutoLocalise = null;

    /// <summary>
    /// Cached copy of the last isAstronaut value; the getter returns this rather than reading the
    /// active state of the skill objects.
    /// </summary>
    private bool _isAstronaut = false;

    /// <summary>
    /// Reports true when no Animator is assigned, so a row without one always counts as ready.
    /// </summary>
    public bool isAnimatorInitialised {
        get {
            if (_animator != null) return _animator.isInitialized;
            return true;
        }
    }

    /// <summary>
    /// With no Toggle assigned, isOn and interactable both read as false and writes to them are
    /// ignored.
    /// </summary>
    public bool isOn {
        get {
            if (toggle == null) return false;
            return toggle.isOn;
        }
        set {
            if (toggle != null)
                toggle.isOn = value;
        }
    }

    public bool interactable {
        get {
            if (toggle == null) return false;
            return toggle.interactable;
        }
        set {
            if (toggle != null)
                toggle.interactable = value;
        }
    }

    public Sprite portrait {
        set {
            portraitImage.sprite = value;
        }
    }

    public string crewMemberName {
        set {
            if (nameTextSetter != null)
                nameTextSetter.text = value;
        }
    }

    public string crewMemberStatus {
        set {
            statusTextSetter.text = value;
        }
    }

    public Button recruitButton {
        get {
            return _recruitButton;
        }
    }

    /// <summary>
    /// Parameter names passed to SetBool must match the Animator Controller's parameters exactly,
    /// or Unity logs a warning and nothing changes.
    /// </summary>
    public bool isHiringView {
        set {
            if (_animator != null)
                _animator.SetBool ("Hiring View", value);
        }
    }

    public bool isDead {
        set {
            if (_animator != null)
                _animator.SetBool ("Is Dead", value);
        }
    }

    /// <summary>
    /// Shows exactly one of the two skill groups: true activates piloting, mechanic and mission and
    /// hides science, engineer and PR; false does the reverse.
    /// </summary>
    public bool isAstronaut {
        get {
            return _isAstronaut;
        }
        set {
            _isAstronaut = value;
            pilotingSkillGameObject.SetActive (_isAstronaut);
            mechanicSkillGameObject.SetActive (_isAstronaut);
            missionSkillGameObject.SetActive (_isAstronaut);

            scienceSkillGameObject.SetActive (!_isAstronaut);
            engineerSkillGameObject.SetActive (!_isAstronaut);
            prSkillGameObject.SetActive (!_isAstronaut);
        }
    }

    public int pilotingSkill {
        set {
            pilotingSkillTextSetter.text = value.ToString ();
        }
    }

    public int mechanicSkill {
        set {
            mechanicSkillTextSetter.text = value.ToString ();
        }
    }

    public int missionSkill {
        set {
            missionSkillTextSetter.text = value.ToString ();
        }
    }

    public int scienceSkill {
        set {
            scienceSkillTextSetter.text = value.ToString ();
        }
    }

    public int engineerSkill {
        set {
            engineerSkillTextSetter.text = value.ToString ();
        }
    }

    public int prSkill {
        set {
            prSkillTextSetter.text = value.ToString ();
        }
    }

    /// <summary>
    /// Stores the age under the "age" variable of the retirement text rather than writing text
    /// directly; SetRetirementActive decides whether that text is shown at all.
    /// </summary>
    public int retirementAge {
        set {
            if (retirementAutoLocalise != null)
                retirementAutoLocalise.variables.Set ("age", value);
        }
    }

    public void SetRetirementActive (bool active) {
        if (retirementObject != null)
            retirementObject.SetActive (active);
    }

    /// <summary>
    /// Both events are cleared before binding, so repeated Setup calls on the same row replace
    /// earlier handlers instead of stacking them, and a null action leaves its event with no
    /// runtime listener. RemoveAllListeners does not touch listeners assigned in the Inspector.
    /// </summary>
    public void Setup (string nameText, Action onClick = null, Action onDouble = null) {
        crewMemberName = nameText;
        if (clicks != null) {
            clicks.onClick.RemoveAllListeners ();
            clicks.onDouble.RemoveAllListeners ();

            if (onClick != null)
                clicks.onClick.AddListener (() => onClick ());
            if (onDouble != null)
                clicks.onDouble.AddListener (() => onDouble ());
        }
    }

    public void Select () {
        if (toggle != null)
            toggle.SelectAndSetOn ();
    }
}
