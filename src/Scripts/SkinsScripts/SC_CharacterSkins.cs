/*
 * Builds skin tables from the character's child hierarchy and switches the visible outfit, head
 * accessory, skeleton and dance. Start scans the first head-accessory holder, the normal-clothes
 * holder and every SC_CharacterSkeleton child, and hides all skeletons after the first. Normal
 * clothes and head accessories need the first skeleton, so their setters switch back to it before
 * applying. Switching skeleton copies the running animator state and parameters onto the new one
 * through CL_AnimatorState. Every setter looks entries up by name and reads the Character
 * component's current skeleton, so Start must run before any of them.
 */
using UnityEngine;

public class SC_CharacterSkins : MonoBehaviour {
	/// <summary>
	/// Remembers the accessory's local rotation and scale from construction, so it can move between
	/// parents and keep the same local look.
	/// </summary>
	public class Cl_HeadAccesory {
		public string s_accessory_name;

		public Transform t_headAccessory;

		[HideInInspector]
		public Vector3 v3_local_rotation;

		[HideInInspector]
		public Vector3 v3_local_scale;

		public Cl_HeadAccesory(Transform _t_accesory) {
			t_headAccessory = _t_accesory;
			v3_local_rotation = _t_accesory.localEulerAngles;
			v3_local_scale = _t_accesory.localScale;
			s_accessory_name = t_headAccessory.name;
		}

		/// <summary>
		/// The stored rotation and scale are reapplied and the position zeroed after reparenting,
		/// because assigning parent keeps the world placement and changes the local values.
		/// </summary>
		public void ChangeAcessoryParent(Transform _t_NewParent, bool b_isEnabled) {
			t_headAccessory.parent = _t_NewParent;
			t_headAccessory.localScale = v3_local_scale;
			t_headAccessory.localPosition = Vector3.zero;
			t_headAccessory.localEulerAngles = v3_local_rotation;
			t_headAccessory.gameObject.SetActive(b_isEnabled);
		}
	}

	public class Cl_NormalCloth {
		public string s_clothName;

		public Transform[] t_clothes;

		public Cl_NormalCloth(Transform _t_cloth) {
			s_clothName = _t_cloth.name;
			// The result includes the holder Transform itself and its inactive children, so
			// EnableClothes toggles the whole group.
			t_clothes = _t_cloth.GetComponentsInChildren<Transform>(true);
		}

		public void EnableClothes(bool _b) {
			foreach (Transform t_cloth in t_clothes) {
				t_cloth.gameObject.SetActive(_b);
			}
		}
	}

	/// <summary>
	/// Pairs a skeleton with its GameObject name, which is the key SetSpecialClothes matches on.
	/// </summary>
	public class CL_SpecialCloth {
		
		public string s_special_cloth_name;
		public SC_CharacterSkeleton character;

		public CL_SpecialCloth(SC_CharacterSkeleton _skeleton) {
			s_special_cloth_name = _skeleton.name;
			character = _skeleton;
		}
	}

	
	/// <summary>
	/// Index 0 stores the accessories and index 1 is where the chosen one is mounted; Start reads
	/// only the children of index 0.
	/// </summary>
	[SerializeField]
	private Transform[] head_accesories_parent;

	[SerializeField]
	private Transform t_normal_clothes_parent;

	[SerializeField]
	private AnimationClip[] dancesAnimations;

	private Cl_HeadAccesory[] head_accesories;

	private Cl_NormalCloth[] normal_clothes;

	private CL_SpecialCloth[] special_clothes;

	private Character character;

	private void Start() {
		character = GetComponent<Character>();
		// Children are listed here before any move, because SetHeadAccessory later reparents the
		// chosen one under index 1, which lowers this holder's childCount.
		head_accesories = new Cl_HeadAccesory[head_accesories_parent[0].childCount];
		for (int i = 0; i < head_accesories_parent[0].childCount; i++) {
			head_accesories[i] = new Cl_HeadAccesory(head_accesories_parent[0].GetChild(i));
		}

		normal_clothes = new Cl_NormalCloth[t_normal_clothes_parent.childCount];
		for (int j = 0; j < t_normal_clothes_parent.childCount; j++) {
			normal_clothes[j] = new Cl_NormalCloth(t_normal_clothes_parent.GetChild(j));
		}

		// Inactive skeletons are included; the first one found stays active and becomes the
		// default that clothes and accessories need.
		SC_CharacterSkeleton[] skeletons = GetComponentsInChildren<SC_CharacterSkeleton>(true);
		special_clothes = new CL_SpecialCloth[skeletons.Length];
		for (int k = 0; k < skeletons.Length; k++) {
			special_clothes[k] = new CL_SpecialCloth(skeletons[k]);
			if (k != 0) {
				skeletons[k].gameObject.SetActive(false);
			}
		}
	}

	public void GenerateRandomSkin()
	{
		
		if (Random.value > 1f)
		{
			SetSpecialClothes(special_clothes[Random.Range(0, special_clothes.Length)].s_special_cloth_name);
		}
		else
		{
			// Integer Random.Range excludes its upper bound, so each pick is a valid index while
			// the table is non-empty.
			SetNormalClothes(normal_clothes[Random.Range(0, normal_clothes.Length)].s_clothName);
			SetHeadAccessory(head_accesories[Random.Range(0, head_accesories.Length)].s_accessory_name);
		}

		// The clip is picked directly, then SetDance finds it again by its name.
		SetDance(dancesAnimations[Random.Range(0, dancesAnimations.Length)].name);
	}

	/// <summary>
	/// Only the first clip with the given name is used, and an unknown name changes nothing.
	/// </summary>
	public void SetDance(string _s_dance_Name) {
		for (int i = 0; i < dancesAnimations.Length; i++) {
			if (dancesAnimations[i].name == _s_dance_Name) {
				SC_CharacterSkeleton[] skeletons = GetComponentsInChildren<SC_CharacterSkeleton>(true);
				for (int j = 0; j < skeletons.Length; j++) {
					// Every skeleton, hidden or not, gets a new override controller built on
					// whatever controller it currently runs.
					AnimatorOverrideController animatorOverrideController = new AnimatorOverrideController(skeletons[j].animator.runtimeAnimatorController);
					skeletons[j].animator.runtimeAnimatorController = animatorOverrideController;
					// The override is keyed by the clip name oldDancing in the underlying
					// controller.
					animatorOverrideController["oldDancing"] = dancesAnimations[i];
				}
				break;
			}
		}
	}

	public void SetSpecialClothes(string _s_special_cloth_Name) {
		for (int i = 0; i < special_clothes.Length; i++) {
			if (special_clothes[i].s_special_cloth_name == _s_special_cloth_Name) {
				// Choosing the skeleton already shown stops here and leaves state and visibility
				// untouched.
				if (character.sc_CharSkel_current.name == _s_special_cloth_Name) {
					break;
				}
				// The target is activated first so its Animator is live when the copied state is
				// pasted.
				special_clothes[i].character.gameObject.SetActive(true);
				
				CopyAnimator(character.sc_CharSkel_current.animator, special_clothes[i].character.animator);

				// The old skeleton is hidden only after its animator has been read.
				character.sc_CharSkel_current.gameObject.SetActive(false);
				character.sc_CharSkel_current = special_clothes[i].character;
				return;
			}
		}
	}

	public void SetNormalClothes(string _s_cloth_name) {
		// Names are compared rather than objects, so the default is whichever skeleton shares its
		// name with special_clothes[0].
		if (character.sc_CharSkel_current.name != special_clothes[0].s_special_cloth_name) {
			SetSpecialClothes(special_clothes[0].s_special_cloth_name);
		}
		for (int i = 0; i < normal_clothes.Length; i++) {
			if (normal_clothes[i].s_clothName == _s_cloth_name) {
				// Only the matching outfit stays visible; an unknown name hides every outfit.
				normal_clothes[i].EnableClothes(true);
			} else {
				normal_clothes[i].EnableClothes(false);
			}
		}
	}

	public void SetHeadAccessory(string _s_name) {
		if (character.sc_CharSkel_current.name != special_clothes[0].s_special_cloth_name) {
			SetSpecialClothes(special_clothes[0].s_special_cloth_name);
		}
		for (int i = 0; i < head_accesories.Length; i++) {
			if (head_accesories[i].s_accessory_name == _s_name) {
				// The chosen accessory mounts on holder 1 and every other one returns hidden to
				// holder 0.
				head_accesories[i].ChangeAcessoryParent(head_accesories_parent[1], true);
			} else {
				head_accesories[i].ChangeAcessoryParent(head_accesories_parent[0], false);
			}
		}
	}


    public void CopyAnimator(Animator _ator_from,Animator _ator_to)
    {
        CL_AnimatorState original = new CL_AnimatorState(_ator_from);
        original.PasteAnimatorState(_ator_to);
    }

    [System.Serializable] 
	public class CL_AnimatorState
    {
        public int i_stateNameHash;
        public float f_speed;
        public float f_normalizedTime;
        public CL_animator_parameter[] parameters;
        public CL_AnimatorState(Animator _animator)
        {
            parameters = new CL_animator_parameter[_animator.parameters.Length];
            // Only the state of layer 0 is captured; other layers are not copied.
            f_speed = _animator.GetCurrentAnimatorStateInfo(0).speed;
            f_normalizedTime = _animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            i_stateNameHash = _animator.GetCurrentAnimatorStateInfo(0).shortNameHash;

            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = new CL_animator_parameter(_animator.parameters[i], _animator);
            }

        }
        public void  PasteAnimatorState(Animator _animator)
        {
            // Jumps straight to the stored state by short name hash at the same normalized time,
            // so 0.25 resumes a quarter of the way through the clip.
            _animator.Play(i_stateNameHash, 0, f_normalizedTime);
            // The state speed read from the source becomes the target animator's overall speed.
            _animator.speed = f_speed;
            for (int i = 0; i < parameters.Length; i++)
            {
              parameters[i].PasteField(_animator);
            }
        }

        [System.Serializable]
        public class CL_animator_parameter
        {
          public string _s_name;
          public AnimatorControllerParameterType _type;

         public  bool b_value;
         public float f_value;
         public int i_value;
          
            /// <summary>
            /// Reads the value that matches the parameter type into one field; a trigger is read as
            /// a bool.
            /// </summary>
            public CL_animator_parameter(AnimatorControllerParameter _ator_parameter,Animator _animator)
            {
                _s_name = _ator_parameter.name;
                _type = _ator_parameter.type;
                if (_type == AnimatorControllerParameterType.Bool) { b_value = _animator.GetBool(_s_name); return; }
                if (_type == AnimatorControllerParameterType.Float) { f_value = _animator.GetFloat(_s_name); return; }
                if (_type == AnimatorControllerParameterType.Trigger) { b_value = _animator.GetBool(_s_name); return; }
                if (_type == AnimatorControllerParameterType.Int) { i_value = _animator.GetInteger(_s_name); return; }
            }

            /// <summary>
            /// Writes the value back using the same type split, restoring triggers through SetBool
            /// to mirror how they were read.
            /// </summary>
            public void PasteField(Animator _animator)
            {
                if (_type == AnimatorControllerParameterType.Bool) { _animator.SetBool(_s_name,b_value); return; }
                if (_type == AnimatorControllerParameterType.Float) { _animator.SetFloat(_s_name, f_value) ; return; }
                if (_type == AnimatorControllerParameterType.Trigger) { _animator.SetBool(_s_name, b_value) ; return; }
                if (_type == AnimatorControllerParameterType.Int) { _animator.SetInteger(_s_name, i_value); return; }
            }
            
        }
    }
}
