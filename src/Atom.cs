/*
 * An atom piece that the player drags into sinks, and that eases its size and position toward
 * targets every frame. DragBegin and DragMove turn the pointer into targetPos on a camera-facing
 * plane through the atom. While a non-full Sink is under the pointer, the target snaps to that
 * sink, and a sink the atom leaves is told through Removed. DragEnd then either drops the atom
 * into the sink or fades it out, and in both cases asks GameLogic to check the solution. Finished
 * spreads a particle effect across bonded atoms through GameLogic's descriptor map.
 */
using System.Collections.Generic;
using UnityEngine;
using Data;
using System.Collections;

public class Atom : Draggable, IAtom
{
    public uint Id
    {
        get
        {
            return descriptor.id;
        }
    }



    public Dictionary<AtomDescriptor, LinearBond> ConnectedAtoms
    {
        get
        {
            return descriptor.connectedAtoms;
        }
    }

    public Transform Transform
    {
        get
        {
            return transform;
        }
    }

    public bool HasDependentAtom
    {
        get
        {
            return false;
        }
    }

    public IAtom DependentAtom
    {
        get
        {
            return null;
        }
    }

    public bool isDraggable;
    public bool isDragged;
    public GameObject connectorPrefab;
    public TextMesh label;
    public TextMesh chargeLabel;
    public float scaleSpeed;
    public float fadeOutTime;
    private Sink sink;
    private bool inSink;
    private Vector3 targetPos;
    public Color incorrectLabelColor;
    public Color correctLabelColor;
    private AtomDescriptor descriptor;
    private Data.CandAtom candidate;
    private float fadeOutParam;
    private bool fadeOut;
    /// <summary>
    /// Sizes are radii: Update sets the scale to twice actualSize, so radius 1 gives scale 2, a
    /// dragged atom (2 × radius) gives scale 4 and a removed one (target 20) gives scale 40.
    /// </summary>
    private float radius = 1;
    private float targetSize = 1;
    private float actualSize = 1;
    private GameLogic gameLogic;
    private Renderer localRenderer;
    /// <summary>
    /// Guards Init, which both Start and the Descriptor setter call; the setter can run before
    /// Start and needs localRenderer.
    /// </summary>
    private bool init = false;
    private ParticleSystem finishParticleSystem;
    /// <summary>
    /// Set by the first Finished call; it stops bonded neighbors from restarting each other's
    /// animation back and forth without end.
    /// </summary>
    private bool finishAnimationStarted = false;

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        if (init)
        {
            return;
        }

        init = true;

        // Radius is read here only once; a later Radius change shows only when a drag start or a
        // drop sets targetSize again.
        targetSize = radius;

        localRenderer = GetComponent<Renderer>();
        targetPos = transform.position;

        // Gives this atom its own copy of the material, so the alpha written during fade-out does
        // not reach renderers sharing the old one.
        localRenderer.material = Instantiate(localRenderer.material);
        gameLogic = UnityUtils.FindComponentInParents<GameLogic>(gameObject);
        finishParticleSystem = GetComponent<ParticleSystem>();

        shaderProvider = new JsonShaderProvider();
        shaderProvider.SetShaderForElement(SupportedPrefabs.Atom, localRenderer.material);

        label.color = correctLabelColor;
    }
    private IShaderProvider shaderProvider;
    public float particeltimer;
    public static bool ison = false;
    private void Update()
    {
        if (fadeOut)
        {
            // Alpha is 1 minus a value that climbs at 1/fadeOutTime per second: with fadeOutTime
            // 0.5 at 60 frames per second, each frame adds about 0.033, and the object is
            // destroyed once the value passes 1, about 31 frames later.
            fadeOutParam += Time.deltaTime / fadeOutTime;
            Color materialColor = localRenderer.material.color;
            materialColor.a = 1 - fadeOutParam;
            localRenderer.material.color = materialColor;

            if (fadeOutParam > 1)
            {
                Destroy(gameObject);
            }
        }

        actualSize = Mathf.MoveTowards(actualSize, targetSize, Time.deltaTime * scaleSpeed);
        transform.localScale = new Vector3(actualSize * 2, actualSize * 2, actualSize * 2);
        if (isDragged)
        {
            // Inside a sink the position is filtered toward the sink center through
            // MathUtils.ExponentialDecayFilter; outside a sink it jumps straight to the pointer
            // point.
            if (inSink)
            {
                transform.position = MathUtils.ExponentialDecayFilter(transform.position, targetPos, .05f, Time.deltaTime);
            }
            else
            {
                transform.position = targetPos;
            }
        }
        transform.rotation = Quaternion.LookRotation(transform.position - Camera.main.transform.position, Camera.main.transform.up);
    }

    public override void DragBegin(Vector3 pos)
    {
        isDragged = true;

        targetSize = radius * 2;
        // The plane faces the camera and passes through the atom, so the drag keeps the atom's
        // depth; if the ray misses the plane, targetPos keeps its old value.
        Plane plane = new Plane(Camera.main.transform.forward, transform.position);
        float distance;
        Ray ray = Camera.main.ScreenPointToRay(pos);
        if (plane.Raycast(ray, out distance))
        {
            targetPos = ray.GetPoint(distance);
        }
    }

    public override void DragMove(Vector3 pos)
    {



        Plane plane = new Plane(Camera.main.transform.forward, transform.position);
        label.color = correctLabelColor;
        float distance;
        Ray ray = Camera.main.ScreenPointToRay(pos);
        if (plane.Raycast(ray, out distance))
        {
            targetPos = ray.GetPoint(distance);
        }

        RaycastHit[] hits = Physics.RaycastAll(ray);

        foreach (RaycastHit hit in hits)
        {
            Sink sinkHit = hit.collider.gameObject.GetComponent<Sink>();
            if (sinkHit != null && !sinkHit.IsFull)
            {
                if (!inSink)
                {
                    if (Preferences.Instance.VibPreferences.Vibrate)
                    {
                        Handheld.Vibrate();
                    }
                }

                // Moving straight from one sink to another tells the old sink that it lost this
                // atom before the new sink is stored.
                if (inSink && this.sink != sinkHit)
                {
                    sink.Removed(this);
                }

                inSink = true;
                targetPos = sinkHit.transform.position;
                this.sink = sinkHit;

                return;
            }
        }
        // No free sink is under the pointer: a sink the atom was in gets Removed and a vibration
        // is made, then the sink state is cleared.
        if (inSink && sink != null)
        {
            sink.Removed(this);
            if (Preferences.Instance.VibPreferences.Vibrate)
            {
                Handheld.Vibrate();
            }
            label.color = correctLabelColor;
        }
        inSink = false;
        sink = null;
    }

    public override void DragEnd(Vector3 pos)
    {
        isDragged = false;

        if (inSink)
        {
            sink.Dropped(this);

            targetSize = radius;

            Check();
        }
        else
        {
            RemoveFromGame();
        }

        gameLogic.CheckSolution();
    }

    public void Check()
    {
        if (gameLogic.Exercise.HighlightInvalid)
        {
            if (sink.isCorrect)
            {
                label.color = correctLabelColor;
            }
            else
            {
                label.color = incorrectLabelColor;
            }
        }
    }

    public void RemoveFromGame()
    {
        // A candidate descriptor whose count is 0 or more gets this atom back; counts below 0 are
        // left as they are.
        if (descriptor is AtomCandidateDescriptor && ((AtomCandidateDescriptor)descriptor).numberOfAtomsLeft >= 0)
        {
            ((AtomCandidateDescriptor)descriptor).numberOfAtomsLeft += 1;
        }
        fadeOut = true;
        targetSize = 20;
    }

    public void Finished()
    {
        if (descriptor != null && !finishAnimationStarted)
        {
            finishParticleSystem.Play();
            StartCoroutine(StartNeighbors());
            finishAnimationStarted = true;
            Debug.Log("ich werde aufgerufen");
            ison = true;
        }
    }

    /// <summary>
    /// Spreads one bond per 0.1 s: in a chain A–B–C started at A, B starts at 0.1 s and C at 0.2 s,
    /// and B's call back to A does nothing because A's flag is set.
    /// </summary>
    IEnumerator StartNeighbors()
    {
        yield return new WaitForSeconds(0.1f);
        foreach (AtomDescriptor atomDescriptor in descriptor.connectedAtoms.Keys)
        {
            if (gameLogic.AtomDescriptorToAtom.ContainsKey(atomDescriptor))
            {
                gameLogic.AtomDescriptorToAtom[atomDescriptor].Finished();

            }
        }
    }

    public override bool IsDraggable
    {
        get
        {
            if (isDraggable && gameLogic.IMode == GameLogic.InteractionMode.AtomPlacement)
            {
                return true;
            }
            return false;
        }
        set
        {
            isDraggable = value;
        }
    }

    /// <summary>
    /// Examples: 0 gives an empty string, 1 gives "+", -1 gives "-", -2 gives "2-", and 3 gives
    /// "3+".
    /// </summary>
    private string FormatChargeLabel(int charge)
    {
        if (charge == 0)
        {
            return "";
        }
        if (charge == 1)
        {
            return "+";
        }
        if (charge == -1)
        {
            return "-";
        }
        if (charge <= 0)
        {
            return Mathf.Abs(charge) + "-";
        }
        return charge + "+";
    }

	public AtomDescriptor Descriptor {
		get {
			return descriptor;
		}
		set {
			Init ();
			this.descriptor = value;
			
            // Copy material to avoid share effects
			Material material = new Material(localRenderer.sharedMaterial);
			material.color = descriptor.color;
			localRenderer.sharedMaterial = material;

			this.finishParticleSystem.startColor = descriptor.color;
			this.chargeLabel.text = FormatChargeLabel (descriptor.wasAtom.charge);
			this.label.text = AtomLabelEnabler.enableAtomLabelJsonConfig () ? descriptor.name : "";

            // Places the charge label from the renderer bounds: x is the sum of the two half
            // widths and y is the name's half height minus the charge's, so name extents (0.3,
            // 0.2) and charge extents (0.1, 0.05) give (0.4, 0.15).
            Bounds labelBounds = label.GetComponent<MeshRenderer>().bounds;
			Bounds chargeLabelBounds = chargeLabel.GetComponent<MeshRenderer>().bounds;
			Vector3 offset = new Vector3 (chargeLabelBounds.extents.x,  - chargeLabelBounds.extents.y);
			chargeLabel.transform.localPosition = labelBounds.extents + offset;
		}
	}

	public string Element {
		get {
			return descriptor.chem;
		}
		set {
			if (descriptor.chem != value) {
				this.Descriptor = Elements.Instance.ElementDescriptorMap [value];
			}
		}
	}

	public Data.CandAtom Candidate {
		get {
			return candidate;
		}
		set {
			candidate = value;
		}
	}

	public Sink Sink {
		get {
			return sink;
		}
		set {
			// Setting a sink from code also marks the atom as in it, so a later drag away reports
			// Removed to that sink.
			sink = value;
			inSink = true;
		}
	}

	public float Radius {
		get {
			return radius;
		}
		set {
			radius = value;
		}
	}
}
