/*
 * Traces the outline of a texture's opaque area and turns it into a flat mesh on this GameObject.
 * Start calls DoMarch, which copies the pixels, takes the first pixel with alpha above zero as the
 * start and walks the boundary. Step reads the 2x2 pixel block around the current grid corner,
 * encodes it as a 4-bit case and sets the next direction; WalkPerimeter moves one corner per step
 * until back at the start. Triangulator turns the traced points into triangle indices. Only the
 * outline reached from that first opaque pixel is traced.
 */
using UnityEngine;
using System.Collections.Generic;

public class MarchingSquares : MonoBehaviour
{
    public Texture2D m_texture;

    /// <summary>
    /// Direction of the previous step, read only by the diagonal cases 6 and 9.
    /// </summary>
    private StepDirection m_prevStep;
    /// <summary>
    /// Set by Step and consumed by WalkPerimeter to move x or y.
    /// </summary>
    private StepDirection m_nextStep;
    
    private Color[] m_colorData;

    Triangulator tr;
	
    // Use this for initialization
    void Start ()
	{
        Vector2[] pVector2      = DoMarch(m_texture).ToArray();
        tr                      = new Triangulator(pVector2);
        // Indices refer to pVector2 positions, which the vertex array mirrors one to one.
        int[] indices           = tr.Triangulate();

        Vector3[] vertices = new Vector3[pVector2.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            // Points stay in pixel units on the XY plane at z = 0, so the mesh spans the texture's
            // size in pixels.
            vertices[i] = new Vector3(pVector2[i].x, pVector2[i].y, 0);
        }

        Mesh msh = new Mesh();
        msh.vertices = vertices;
        msh.triangles = indices;
        msh.RecalculateNormals();
        msh.RecalculateBounds();

        gameObject.AddComponent(typeof(MeshRenderer));
        MeshFilter filter = gameObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
        filter.mesh = msh;
	}

	public List<Vector2> DoMarch(Texture2D pTargetImage){
		
        m_texture               = pTargetImage;

		//Initiate colordata
        m_colorData             = new Color[m_texture.height * m_texture.width];
        // GetPixels lays out rows from the bottom of the texture upward, left to right, giving the
        // x + y * width indexing used below.
        m_colorData             = m_texture.GetPixels();

		//Find a starting point
        Vector2 pStart          = FindStartPoint();

		//Circumvent the perimeter
        return  WalkPerimeter((int)pStart.x, (int)pStart.y);

    }

    /// <summary>
    /// Finds the first encountered solid pixel in the texture.
    /// </summary>
    private Vector2 FindStartPoint()
    {
        // Scans in array order, so the start is the opaque pixel in the lowest row with the lowest
        // x there; a fully transparent texture returns (0,0).
        for (int i = 0; i < m_colorData.Length; i++)
        {
            if (m_colorData[i].a > 0.0f)
            {
                // Converts the flat index back to coordinates, e.g. index 37 in a 16-wide texture
                // gives (5, 2).
                return new Vector2(i % m_texture.width, i / m_texture.width);
            }
        }

        return Vector2.zero;
    }

    /// <summary>
    /// Walks the perimeter.
    /// </summary>
    private List<Vector2> WalkPerimeter(int pStartX, int pStartY)
    {
        // Clamps to 0..width and 0..height; corners may lie one past the last pixel because a
        // corner sits between pixels.
        if (pStartX < 0)
        {
            pStartX = 0;
        }
        else if (pStartX > m_texture.width)
        {
            pStartX = m_texture.width;
        }

        if (pStartY < 0)
        {
            pStartY = 0;
        }
        else if (pStartY > m_texture.height)
        {
            pStartY = m_texture.height;
        }


        List<Vector2> pMarchingSquaresList = new List<Vector2>();
        int x = pStartX;
        int y = pStartY;

        // From the start found by FindStartPoint, only the lower-right pixel of the first corner
        // is solid (case 8), so the walk begins DOWN. For a fully transparent texture, case 0
        // gives NONE, so the loop ends after one pass with the single point (0,0).
        do
        {
            // Sets m_nextStep from the pixels around corner (x, y) before the move below.
            Step(x, y);

            // Corners with x == width or y == height are still walked but not added to the list.
            if (x >= 0 && x < m_texture.width && y >= 0 && y < m_texture.height)
            {
                pMarchingSquaresList.Add(new Vector2(x, y));
            }
            // UP and DOWN change the row index by one (y minus or plus one); NONE leaves x and y
            // unchanged.
            switch (m_nextStep)
            {
                case StepDirection.UP:
                    y--;
                    break;
                case StepDirection.LEFT:
                    x--;
                    break;
                case StepDirection.DOWN:
                    y++;
                    break;
                case StepDirection.RIGHT:
                    x++;
                    break;

            }
        } while (x != pStartX || y != pStartY);

        return pMarchingSquaresList;
    }

    /// <summary>
    /// Steps the specified x and y.
    /// </summary>
    /// <param name="pX">The x.</param>
    /// <param name="pY">The y.</param>
    private void Step(int pX, int pY)
    {
        // The four pixels sharing corner (pX, pY): the corner is the top-left of pixel (pX, pY),
        // so the others are one column left and/or one row lower in index.
        bool bUpLeft = IsPixelSolid(pX - 1, pY - 1);
        bool bUpRight = IsPixelSolid(pX, pY - 1);
        bool bDownLeft = IsPixelSolid(pX - 1, pY);
        bool bDownRight = IsPixelSolid(pX, pY);

        // Saved before m_nextStep is overwritten so the diagonal cases can see how the walk
        // arrived.
        m_prevStep = m_nextStep;

        // Bit values are 1 up-left, 2 up-right, 4 down-left, 8 down-right; e.g. up-left and
        // down-left solid gives 1 + 4 = 5, which steps UP.
        int pDirection = 0;

        if (bUpLeft)
        {
            pDirection |= 1;
        }
        if (bUpRight)
        {
            pDirection |= 2;
        }
        if (bDownLeft)
        {
            pDirection |= 4;
        }
        if (bDownRight)
        {
            pDirection |= 8;
        }

        switch (pDirection)
        {
            case 1:
                m_nextStep = StepDirection.UP;
                break;
            case 2:
                m_nextStep = StepDirection.RIGHT;
                break;
            case 3:
                m_nextStep = StepDirection.RIGHT;
                break;
            case 4:
                m_nextStep = StepDirection.LEFT;
                break;
            case 5:
                m_nextStep = StepDirection.UP;
                break;
            // Case 6 is the diagonal with up-right and down-left solid: arriving while moving UP
            // turns LEFT, any other arrival turns RIGHT, so the arrival direction decides which
            // touching region the walk follows.
            case 6:
                if (m_prevStep == StepDirection.UP)
                {
                    m_nextStep = StepDirection.LEFT;
                }
                else
                {
                    m_nextStep = StepDirection.RIGHT;
                }
                break;
            case 7:
                m_nextStep = StepDirection.RIGHT;
                break;
            case 8:
                m_nextStep = StepDirection.DOWN;
                break;
            // The other diagonal, 9, also uses the previous direction to stay on one outline.
            case 9:
                if (m_prevStep == StepDirection.RIGHT)
                {
                    m_nextStep = StepDirection.UP;
                }
                else
                {
                    m_nextStep = StepDirection.DOWN;
                }
                break;
            case 10:
                m_nextStep = StepDirection.DOWN;
                break;
            case 11:
                m_nextStep = StepDirection.DOWN;
                break;
            case 12:
                m_nextStep = StepDirection.LEFT;
                break;
            case 13:
                m_nextStep = StepDirection.UP;
                break;
            case 14:
                m_nextStep = StepDirection.LEFT;
                break;
            // Cases 0 and 15, all empty or all solid, have no edge through the corner and give
            // NONE.
            default:
                m_nextStep = StepDirection.NONE;
                break;
        }
    }

    /// <summary>
    /// Determines whether the specified x and Y position is solid.
    /// </summary>
    /// <param name="pX">The x.</param>
    /// <param name="pY">The y.</param>
    /// <returns>
    /// 	<c>true</c> if the specified pixel is solid; otherwise, <c>false</c>.
    /// </returns>
    private bool IsPixelSolid(int pX, int pY)
    {
        // Pixels outside the texture count as empty, so shapes touching the border are closed
        // along the image edge.
        if (pX < 0 || pY < 0 || pX >= m_texture.width || pY >= m_texture.height)
        {
            return false;
        }

        // Any alpha above zero counts as solid, even barely visible pixels.
        if (m_colorData[pX + pY * m_texture.width].a > 0.0f)
        {
            return true;
        }
        return false;
    }

    private enum StepDirection:int 
    {
        NONE = 0,
        UP = 1,
        LEFT = 2,
        DOWN = 3,
        RIGHT = 4
    };


}
