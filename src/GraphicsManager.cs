/*
 * Holds the scene's particle systems and a level-info text mesh. It reuses each shared system
 * instead of creating new ones: a call moves the chosen system to a point, sets its rotation,
 * facing and scale, and emits a burst there. CheckName picks the system from a shape name and a
 * rebound flag; ClearChildren wipes live particles from all of them. The TZ helpers pass a
 * movement flag to MaterialUpdate or LineBehaviour components on a given object's children.
 */
using UnityEngine;

public class GraphicsManager : Singleton<GraphicsManager>
{
    public ParticleSystem DeathParticles;
    public ParticleSystem EndParticles;
    
	public ParticleSystem TriangleParticles;
	public ParticleSystem SquareParticles;
	public ParticleSystem HalfCircleParticles;
	public ParticleSystem HexaParticles;
	public ParticleSystem CircleParticles;
	public ParticleSystem TriangleRectParticles;
	public ParticleSystem CircleParticlesRebound;
	public ParticleSystem TriangleRectParticlesRebound;
	public ParticleSystem HalfCircleParticlesRebound;
	public ParticleSystem TriangleParticlesRebound;
	public ParticleSystem HexaParticlesRebound;
	public ParticleSystem SquareParticlesRebound;

	public TextMesh LevelInfos;

	public GameObject TapToRetry;

    /// <summary>
    /// z is forced to 0. A zero _up keeps _rot; any other value makes it the forward axis and
    /// overrides part of the rotation. A zero _scale resets the scale to one, so a scale from an
    /// earlier call does not carry over.
    /// </summary>
    public void InstanciateParticle(Vector2 _pos, Quaternion _rot, ParticleSystem _part, int _emitNumber = 20, Vector3 _up = default(Vector3), Vector3 _scale = default(Vector3))
    {
        _part.transform.position = new Vector3(_pos.x, _pos.y, 0);
        _part.transform.rotation = _rot;
        if (_up != default(Vector3))
            _part.transform.forward = _up;
        if (_scale != default(Vector3))
        {
            _part.transform.localScale = _scale;
        }
        else
            _part.transform.localScale = Vector3.one;

        _part.GetComponent<ParticleSystem>().Emit(_emitNumber);
    }

    /// <summary>
    /// Names must match exactly, case included. "Bound" and unknown names fall back to the triangle
    /// systems: "S_Hexagon" with rebound true gives HexaParticlesRebound, and "" gives
    /// TriangleParticles. This method takes _scale before _up, the reverse of InstanciateParticle,
    /// and passes them on in that method's order.
    /// </summary>
    public void CheckName(bool rebound, Vector2 _pos, Quaternion _rot, string _name = "", int _emitNumber = 20, Vector3 _scale = default(Vector3), Vector3 _up = default(Vector3))
    {
        ParticleSystem _part;

        if (rebound)
        {
            switch (_name)
            {
                case ("S_Circle"):
                    _part = CircleParticlesRebound;
                    break;
                case ("S_HalfCircle"):
                    _part = HalfCircleParticlesRebound;
                    break;
                case ("S_Hexagon"):
                    _part = HexaParticlesRebound;
                    break;
                case ("S_Square"):
                    _part = SquareParticlesRebound;
                    break;
                case ("S_Triangle"):
                    _part = TriangleParticlesRebound;
                    break;
                case ("S_Triangle Rectangle"):
                    _part = TriangleRectParticlesRebound;
                    break;
                case "Bound":
                    _part = TriangleParticlesRebound;
                    break;
                default:
                    _part = TriangleParticlesRebound;
                    break;
            }
        }
        else
        {
            switch (_name)
            {
                case ("S_Circle"):
                    _part = CircleParticles;
                    break;
                case ("S_HalfCircle"):
                    _part = HalfCircleParticles;
                    break;
                case ("S_Hexagon"):
                    _part = HexaParticles;
                    break;
                case ("S_Square"):
                    _part = SquareParticles;
                    break;
                case ("S_Triangle"):
                    _part = TriangleParticles;
                    break;
                case ("S_Triangle Rectangle"):
                    _part = TriangleRectParticles;
                    break;
                case "Bound":
                    _part = TriangleParticles;
                    break;
                default:
                    _part = TriangleParticles;
                    break;
            }
        }
        InstanciateParticle(_pos, _rot, _part, _emitNumber, _up, _scale);
    }

    /// <summary>
    /// Removes live particles from all 14 systems; the text mesh and TapToRetry are left as they
    /// are.
    /// </summary>
    public void ClearChildren()
    {
        TriangleParticles.Clear();
        SquareParticles.Clear();
        HalfCircleParticles.Clear();
        HexaParticles.Clear();
        CircleParticles.Clear();
        TriangleRectParticles.Clear();
        CircleParticlesRebound.Clear();
        TriangleRectParticlesRebound.Clear();
        HalfCircleParticlesRebound.Clear();
        TriangleParticlesRebound.Clear();
        HexaParticlesRebound.Clear();
        SquareParticlesRebound.Clear();
        DeathParticles.Clear();
        EndParticles.Clear();
    }

    /// <summary>
    /// Only the first child of the object receives the flag.
    /// </summary>
    public void SetCircTZ(GameObject _TZGraph, bool mov)
    {
        _TZGraph.transform.GetChild(0).GetComponent<MaterialUpdate>().SetMovement(mov);
    }

    /// <summary>
    /// Each child must carry a LineBehaviour, because every child is given the flag.
    /// </summary>
    public void SetRectTZ(GameObject _TZGraph, bool mov)
    {
        for (int childIndex = 0; childIndex < _TZGraph.transform.childCount; ++childIndex)
        {
            _TZGraph.transform.GetChild(childIndex).GetComponent<LineBehaviour>().SetMovement(mov);
        }
    }

    public void UpdateLevelInfos(string _lvlName)
    {
        LevelInfos.text = _lvlName;
    }

    public void UpdateCounterFromEditor(int _bounces)
    {
    }
}
