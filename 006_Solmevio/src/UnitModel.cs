/*
 * Drives the level-dependent visuals of a unit's model: per-level animations limited to marked
 * bones, and groups of child meshes shown one level at a time. SetUnit must supply the unit before
 * LoadLevelAnimations runs. That method maps the level through a static skin table to an animation
 * level, then switches the visible mesh group. In the editor, Reset and ScanModel collect the
 * bones and mesh groups into serialized arrays, so play mode only reads them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnitModel : MonoBehaviour
{

	protected bool m_useLevelAnimations = false;
	/// <summary>
	/// Index of the mesh group currently shown, or null when none is shown.
	/// </summary>
	protected int? m_iLatestLevelMesh = null;
	public string m_currentAnimationOnLevelName;

	protected BaseEnemy m_pUnit;
	[SerializeField]
	protected Animation m_pAnimation;
	[SerializeField]
	protected Transform[] m_vLevelBones;
	[SerializeField]
	protected ArrayOfTransform[] m_vLevelMesh;


	/// <summary>
	/// Shared by all instances and built on first use. Rows are indexed by the EnemyType value, and
	/// an enemy type without a row is left null.
	/// </summary>
	private static int[][] m_vUnitySkinTable = null;

	public void SetUnit(BaseEnemy pUnit)
	{
		m_pUnit = pUnit;
	}

	protected Animation GetAnimation()
	{
		return m_pAnimation;
	}

	private void Reset()
	{
		m_pAnimation = GetComponent<Animation>();
		FindMeshes();
	}
	
	public int[][] GetUnitySkinTable()
	{
		if(m_vUnitySkinTable == null)
		{
			// Carga la tabla de adaptacion.
			LoadUnitySkinTable();
		}
	
		return m_vUnitySkinTable;
    }

    public void LoadUnitySkinTable()
    {
        // 18 rows are allocated; only the enemy types listed below get one.
        m_vUnitySkinTable = new int[18][];
        //Level transition tables for each animated troop button
        m_vUnitySkinTable[(int)EnemyType.ENEMY_ALIEN3]=			new int[]{0,0,1,1,2,3};
        m_vUnitySkinTable[(int)EnemyType.ENEMY_FLYALIEN3]=		new int[]{0,0,1,1,2,3};
        m_vUnitySkinTable[(int)EnemyType.ENEMY_METAL3]=			new int[]{0,0,1,1,2,3};
        m_vUnitySkinTable[(int)EnemyType.ENEMY_ROBOWEAPON]=		new int[]{0,1,2,3,4};
        m_vUnitySkinTable[(int)EnemyType.ENEMY_MMROBOTHIN]=		new int[]{0,1,2,3,4,5};
        m_vUnitySkinTable[(int)EnemyType.ENEMY_TOUWER_MUTANT21]=	new int[]{0,2,3,4,5};
        m_vUnitySkinTable[(int)EnemyType.ENEMY_ROBOT3]=			new int[]{0,1,2,3,4,5};
    }

    public virtual void LoadLevelAnimations(int iNewLevel) 
	{
		UpdateBone(iNewLevel);
		UpdateMesh(iNewLevel);
	}
	
	protected void UpdateBone(int iNewLevel)
	{
		if (m_vLevelBones == null || m_vLevelBones.Length < 1)
		{
			m_useLevelAnimations = false;
			return;
		}

		m_useLevelAnimations = true;

		// Needs SetUnit first and a table row for this enemy type. Levels past the end of the row
		// are clamped: with the row {0,0,1,1,2,3}, level 7 becomes index 5 and gives animation
		// level 3, while levels 0 and 1 give 0 and turn level animations off.
		int maxLevel = GetUnitySkinTable()[(int)m_pUnit.m_EnemyType].Length;
		iNewLevel = iNewLevel >= maxLevel ? maxLevel - 1 : iNewLevel;

		int alienLevel = GetUnitySkinTable()[(int)m_pUnit.m_EnemyType][iNewLevel];
		
		if(alienLevel <= 0)
		{	
			m_useLevelAnimations = false;
			return;
		}

		// The clip must be named Level plus the mapped number, e.g. Level3; if the Animation has
		// no such clip, nothing more is set up.
		m_currentAnimationOnLevelName = "Level" + alienLevel;
		AnimationState anim = GetAnimation()[m_currentAnimationOnLevelName];
		if (anim == null)
			return;

		anim.layer = 15;
		anim.blendMode = AnimationBlendMode.Blend;

		if(m_vLevelBones != null)
		{
			// Por cada Bone se le aƱade al mixinTransform
			for(int i = alienLevel; i > 0 ; --i)
			{					
				// The bones for every level up to the current one are mixed in. Level 3 adds the
				// transforms whose names contain _Bone_3, _Bone_2 and _Bone_1, which limits the
				// clip to those parts of the hierarchy.
				string sBoneName = "_Bone_" + i.ToString();
				for(int j = 0; j < m_vLevelBones.Length; j++)
				{
					if(m_vLevelBones[j].name.Contains( sBoneName ))
					{
						anim.AddMixingTransform(m_vLevelBones[j]);
					}
					
				}
			}
		}
    }

	protected void UpdateMesh(int iLevel)
	{
		SetMeshLevel(iLevel);
	}

	public void SetMeshLevel(int iLevel)
	{
		if (m_vLevelMesh == null || m_vLevelMesh.Length <= 0)
			return;

		// Asking again for the level already shown does nothing.
		if (m_iLatestLevelMesh.HasValue && m_iLatestLevelMesh.Value == iLevel)
			return;

		if (m_iLatestLevelMesh.HasValue)
			SetMeshVisible(m_iLatestLevelMesh.Value, false);

		// An out-of-range level hides the previous group and shows none. With four groups, moving
		// from 2 to 5 hides group 2 and clears the record.
		if (iLevel < 0 || iLevel >= m_vLevelMesh.Length)
		{
			m_iLatestLevelMesh = null;
		} else {
			m_iLatestLevelMesh = iLevel;
			SetMeshVisible(iLevel, true);
		}
	}

	protected void SetMeshVisible(int iIndex, bool bVisble)
	{
		if (m_vLevelMesh == null)
			return;

		if (iIndex < 0 || iIndex >= m_vLevelMesh.Length)
			return;

		ArrayOfTransform meshes = m_vLevelMesh[iIndex];
		if (meshes != null)
		{
			// Each non-null transform's GameObject is toggled; inactive children stay in the
			// hierarchy and can be shown again.
			for (int j = 0; j < meshes.m_vArray.Length; j++)
			{
				if (meshes[j] != null)
				{
					meshes[j].gameObject.SetActive(bVisble);
				}
			}
		}
	}

	// Encuentra los Bones y los guardo en la lista m_vLevelBones
	public virtual void ScanModel()
	{
		// Runs only in the editor outside play mode, so the serialized arrays are filled at edit
		// time.
		if (Application.isPlaying || !Application.isEditor)
			return;

		FindBones();
		FindMeshes();
	}

	protected void FindBones()
	{
		List<Transform> lvl_bones = new List<Transform>();

		// Passing true includes inactive children, which matters because hidden level meshes are
		// inactive.
		Transform[] children = GetComponentsInChildren<Transform>(true);
		for (int i = 0; i < children.Length; i++)
		{
			if (children[i].name.Contains("_Bone_"))
			{
				lvl_bones.Add(children[i]);
			}
		}
		m_vLevelBones = lvl_bones.ToArray();
	}

	public Transform[] GetBones()
	{
		return m_vLevelBones;
	}

	protected void FindMeshes()
	{
		// Player units never use level meshes.
		if (m_pUnit != null && m_pUnit.GetUnityType() == UnityType.Player)
		{
			m_vLevelMesh = null;
			return;
		}

		Transform[] children = GetComponentsInChildren<Transform>(true);
		List<List<Transform>> lvl_list = new List<List<Transform>>(8);
		bool use_fx_mesh = false;

		for (int i = 0; i < children.Length; i++)
		{
			Transform t = children[i];

			// Each child whose name starts with model opens a new level group in the order
			// returned, so the nth such child becomes level n-1.
			if (t.name.StartsWith("model"))
			{
				lvl_list.Add(new List<Transform>(new Transform[] { t }));
			}
			// Only a lowercase fx prefix turns on the pass below, which then compares lowercased
			// names.
			if (!use_fx_mesh && t.name.StartsWith("fx"))
			{
				use_fx_mesh = true;
			}
		}

		if (use_fx_mesh)
		{
			for (int i = 0; i < children.Length; i++)
			{
				Transform t = children[i];
				string name = t.name.ToLower();
				if (name.StartsWith("fx"))
				{
					for (int lvlIndex = 0; lvlIndex < lvl_list.Count; lvlIndex++)
					{
						// Attaches an fx child to a group by its two-digit index under either
						// spelling, e.g. fxposition_01_glow joins group 1; an fx child with no
						// matching group is left out.
						if (name.StartsWith("fxpostion_" + lvlIndex.ToString("00")) ||
						   name.StartsWith("fxposition_" + lvlIndex.ToString("00")))
						{
							lvl_list[lvlIndex].Add(t);
							break;
						}
					}
				}
			}
		}

		// A single model group is treated as a plain model, which leaves m_vLevelMesh null so
		// SetMeshLevel does nothing. With more groups, all start hidden until a level is set.
		if (lvl_list.Count > 1)
		{
			// Agrega los transforms que son para cada nivel por separado
			m_vLevelMesh = new ArrayOfTransform[lvl_list.Count];
		
			for (int i = 0; i < m_vLevelMesh.Length; i++)
			{
				m_vLevelMesh[i] = lvl_list[i].ToArray();
			}

			for (int i = 0; i < m_vLevelMesh.Length; i++)
			{
				SetMeshVisible(i, false);
			}
		}
		else
		{
			// Son meshes normales
			m_vLevelMesh = null;
		}
	}

	
};
