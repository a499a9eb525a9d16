using UnityEngine;
using System.Reflection;  // just to support notification system

/// <summary>
/// Class used for grid related helper functions.
/// </summary>
public class GridOperations : MonoBehaviour {
  private static Notify notify = null;

  void Awake() {
    if ( notify == null ) {
      notify = new Notify( this.GetType().Name );
    }
  }

  /// <summary>
  /// These buffers are shared. The blockCounts output is cachedBlockCounts itself, so the next call
  /// overwrites it; copy the result to keep it. They are reallocated only when the color count
  /// changes.
  /// </summary>
  static public int[] cachedBlockCounts = null;
  static public float[] cachedFloatDistances = null;

  /// <summary>
  /// Splits totalBlocks across colors in proportion to colorWeights, then adjusts the rounded
  /// counts until they sum exactly. Example: weights {1,1,1} and 10 blocks give 3.33 each, rounded
  /// to 3,3,3 = 9. Index 0, the first of the tied largest remainders, gets +1, giving 4,3,3.
  /// </summary>
  static public void getColorDistributionForBlockCount(int totalBlocks, ref float[] colorWeights, out int[] blockCounts) {
    if ( cachedBlockCounts == null || cachedBlockCounts.Length != colorWeights.Length ) {
      cachedBlockCounts = new int[colorWeights.Length];
    }
    if ( cachedFloatDistances == null || cachedFloatDistances.Length != colorWeights.Length ) {
      cachedFloatDistances = new float[colorWeights.Length];
    }

    blockCounts = cachedBlockCounts;
    float[] floatDistances = cachedFloatDistances;

    float totalWeight = 0f;
    for ( int i = 0; i < colorWeights.Length; i++ ) {
      totalWeight += colorWeights[i];
    }

    for ( int i = 0; i < colorWeights.Length; i++ ) {
      float theoreticalCount = (totalWeight > 0f) ? ((colorWeights[i] / totalWeight) * totalBlocks) : 0f;
      int roundedCount = Mathf.RoundToInt(theoreticalCount);
      blockCounts[i] = roundedCount;
      floatDistances[i] = Mathf.Abs(theoreticalCount - roundedCount); // should have enough precision per frame, mmm
    }


    // Each pass moves one count by one toward totalBlocks, so the loop always ends. Once every
    // remainder is zero, index 0 takes each further correction, so all-zero weights put every
    // block on color 0. colorWeights must be non-empty unless totalBlocks is 0, since corrections
    // index element 0.
    int currentBlockCount = 0;
    do {
      currentBlockCount = 0;
      for ( int i = 0; i < blockCounts.Length; i++ ) {
        currentBlockCount += blockCounts[i];
      }

      if ( currentBlockCount != totalBlocks ) {
        // find nearest rounded count
        int indexWithMaxDistance = 0;
        float maxDistance = 0f;
        for ( int i = 0; i < floatDistances.Length; i++ ) {
          if ( floatDistances[i] > maxDistance ) {
            maxDistance = floatDistances[i];
            indexWithMaxDistance = i;
          }
        }

        // add/remove from that to correct
        blockCounts[indexWithMaxDistance] += (currentBlockCount < totalBlocks) ? 1 : -1;
        floatDistances[indexWithMaxDistance] = 0f; // this changes uniformity, thus we need to recompute until we adjust every difference/distance as 0.
      }
    } while ( currentBlockCount != totalBlocks );
  }

  // Consider a "worst" scenario where top left, runs from left to right, ending 'worst' on
  //   the rightmost row, ie mid-right cube is 'worst'.  Trying to consider how to simply fix
  //   the worst scenario in general.  Thought about maximizing distance, but the issue
  //   exists that its difficult to actually determine closeness on a 2D(or 3D) grid, especially
  //   given that its semi-wide (more rows that columns)... Also easier, said about minimium
  //   guarantee distance between all cells, which is harder (domino->marble effect)

  // We've a winner!  I'm going to adjust the matchIndexA of the offending cubes.  Wondering
  //   about whether to adjust all of the offending or winning cubes, will play around
  //   for effects.   Going to try to encourage non-symmetrical, so this is public so I can
  //   edit in-editor for testing.  The winner will be whatever turns into more consequtives.
  public void optimizeCrateDistribution(Grid grid, ref Wellenia3DArray<IGridValue> grid3D, int cols, int rows) {
    // Only depth layer 0 is examined. Non-crate cells get match index -2, so they never join a
    // cluster or get reassigned.
    Block[,] cubes = new Block[cols, rows];
    int cubeCount = 0;
    bool[,] visited = new bool[cols, rows];
    int[,] matchIndices = new int[cols, rows];
    for ( int c = 0; c < cols; c++ ) {
      for ( int r = 0; r < rows; r++ ) {
        IGridValue gridValue = grid3D.getValue(c, r, 0);
        if ( gridValue != null ) {
          if ( gridValue is Block && ((Block)gridValue).isCrate() ) {
            cubes[c, r] = (Block)gridValue;
            matchIndices[c, r] = cubes[c, r].getMatchIndex();
            cubeCount++;
            continue;
          }
        }
        matchIndices[c, r] = -2;
      }
    }

    // generate new values, if num consequetive is > 1 * set the bool to true, if the
    // numConsequetive is less than the one currently stored, then set that to the bool.
    int maxIterations = 1500;
    int maxConsequtives = 3;
    float percToPassAsFine = -1f; // by default, no %, but if we do sizes larger in the future, lets be accomodating
    int[,] bestReplacement = new int[cols, rows];
    int bestConsequtiveCount = -1;
    int consequtiveCount = 0;

    if ( percToPassAsFine > 0f ) {
      maxConsequtives = (int)(cubeCount * percToPassAsFine);
    }

    // brute force, use some heuristics, iterate up to max iterations, and whatever iteration
    //  generates the lowest count of neighbors, subtracting 1, that is the new matchIndex
    //  assignments.
    int consvar = 0;
    for ( int t = 0; t < maxIterations; t++ ) {
      for ( int iCol = 0; iCol < cols; iCol++ ) {
        for ( int iRow = 0; iRow < rows; iRow++ ) {
          visited[iCol, iRow] = false;
        }
      }

      // consider numNeighbors for each vertex
      int totalNeighbors = 0;
      // Sums the sizes of same-index clusters of two or more crates: an isolated crate adds 0, a
      // pair adds 2 and a run of three adds 3.
      for ( int iCol = 0; iCol < cols; iCol++ ) {
        for ( int iRow = 0; iRow < rows; iRow++ ) {
          if ( matchIndices[iCol, iRow] != -2 && !visited[iCol, iRow] ) {
            int neighbors = numNeighbors(iCol, iRow, matchIndices, ref visited);
            if ( neighbors > 1 ) {
              totalNeighbors += neighbors;
            }
          }
        }
      }

      // At or below maxConsequtives (3) the current indices are accepted. Resetting
      // bestConsequtiveCount to -1 tells the write-back to use matchIndices rather than
      // bestReplacement.
      if ( totalNeighbors <= maxConsequtives ) {
        consequtiveCount = totalNeighbors;
        bestConsequtiveCount = -1;
        break;
      }

      if ( bestConsequtiveCount == -1 || totalNeighbors < bestConsequtiveCount ) {
        consequtiveCount = totalNeighbors;
        bestConsequtiveCount = totalNeighbors;
        for ( int iCol = 0; iCol < cols; iCol++ ) {
          for ( int iRow = 0; iRow < rows; iRow++ ) {
            bestReplacement[iCol, iRow] = matchIndices[iCol, iRow];
          }
        }
      }

      // matchIndices is handed to generateIndex while it is being overwritten, so each call sees
      // the cells already regenerated in this pass. The arrangement made in the final iteration is
      // never scored.
      for ( int iCol = 0; iCol < cols; iCol++ ) {
        for ( int iRow = 0; iRow < rows; iRow++ ) {
          if ( matchIndices[iCol, iRow] != -2 ) {
            matchIndices[iCol, iRow] = grid.generateIndex(2, 1f, matchIndices);
          }
        }
      }
      // consvar counts regenerations. It stays 0 when the first arrangement already passes, which
      // leaves the grid untouched.
      consvar++;
    }


    // set the program var, if we did any reloop iterations
    if ( consvar > 0 ) {
      // update the grid to these values
      for ( int c = 0; c < cols; c++ ) {
        for ( int r = 0; r < rows; r++ ) {
          if ( cubes[c, r] != null ) {
            int val = cubes[c, r].getMatchIndex();
            int replacement = -1;
            if ( bestConsequtiveCount != -1 ) {
              // loop limit reached
              replacement = bestReplacement[c, r];
            } else {
              // fast exit
              replacement = matchIndices[c, r];
            }

            // Only cells whose index actually changed are written back.
            if ( val != replacement ) {
              grid.setGridCellMatchIndex(c, r, replacement, true);
            }
          }
        }
      }
    }

    string msg = "GridOperations.cs > optimizeCrateDistribution(): CRATE DISTRO: in [" + consvar + ", max " + maxIterations + "] loops, achieved [" + consequtiveCount + ", max " + maxConsequtives + "] consequtive crates!";
    // Warns only when every iteration ran without reaching the target.
    if ( consvar >= maxIterations ) {
      notify.Warning(msg);
    }
  }

  /// <summary>
  /// Recursive 4-neighbour flood fill over equal values. Marking a cell visited before recursing
  /// means each cell is counted once. Returns the cluster size including the start cell.
  /// </summary>
  private int numNeighbors(int x, int y, int[,] values, ref bool[,] visited) {
    visited[x, y] = true;
    int count = 1; // adds one for self

    // up, down, left, right
    for ( int z = -1; z <= 1; z++ ) {
      for ( int w = -1; w <= 1; w++ ) {
        if ( Mathf.Abs(z) + Mathf.Abs(w) == 1 ) {
          // ignore diagonals
          int newX = x + z;
          int newY = y + w;
          if ( newX >= 0 && newX < values.GetLength(0) &&
               newY >= 0 && newY < values.GetLength(1) &&
               !visited[newX, newY] && values[x, y] == values[newX, newY]
          ) {
            count += numNeighbors(newX, newY, values, ref visited);
          }
        }
      }
    }

    return count;
  }

  /// <summary>
  /// Passes begin to setColliderEnabled on every block in layer 0.
  /// </summary>
  public void beginEndLevitate(Grid grid, ref Wellenia3DArray<IGridValue> gridArray, int cols, int rows, bool begin) {
    for ( int i = 0; i < cols; i++ ) {
      for ( int j = 0; j < rows; j++ ) {
        IGridValue gridValue = gridArray.getValue(i, j, 0);
        if ( gridValue != null ) {
          if ( gridValue is Block ) {
            ((Block)gridValue).setColliderEnabled(begin);
          }
        }
      }
    }
  }

  public void levitateGrid(Grid grid, ref Wellenia3DArray<IGridValue> gridArray, int cols, int rows, float preTimer) {
    float liftHeightAmplitude = 2.5f;
    float liftHeightVariance = 0.25f;
    float dissonance = 2f;
    float variance = 1.5f;
    float width = cols;
    float lerpFactor = 0.075f;
    float maxPreTime = 2f;

    for ( int i = 0; i < cols; i++ ) {
      for ( int j = 0; j < rows; j++ ) {
        IGridValue gridValue = gridArray.getValue(i, j, 0);
        Transform gTrans = null;

        if ( gridValue != null ) {
          if ( gridValue is Block ) {
            gTrans = ((Block)gridValue).transform;
          } else {
            gridValue = null;
          }
        }

        // move the levitate grid water spout anyway
        Vector3 wfPos = grid.getPositionAt(i, j);
        if ( gTrans != null ) {
          Vector3 levitatePosition = grid.getPositionAt(i, j);

          // A negative preTimer skips lifting, so blocks ease back to their grid positions. From 0
          // to 2 seconds the lift ramps up, and cells near column 0 and the last row start almost
          // fully raised. On an 8x8 grid, cell (0,7) gives 1/16 = 0.0625 and SmoothStep ≈ 0.99,
          // while (7,0) gives 15/16 and ≈ 0.01.
          if ( preTimer >= 0f ) {
            float preTimeAmt = 1f;
            if ( preTimer < maxPreTime ) {
              preTimeAmt = Mathf.Lerp(0f, 1f, preTimer / maxPreTime);
              int distSum = i + (rows - j);
              float distSumNormal = distSum / ((float)(cols + (rows * 1f)));
              preTimeAmt += Mathf.SmoothStep(1f, 0f, distSumNormal);
              preTimeAmt = Mathf.Clamp(preTimeAmt, 0f, 1f);
            }


            // Both coordinates are divided by cols to phase-shift the bob per cell; the height
            // swings 2.5 ± 0.25.
            float frequency = (i / width) * variance;
            frequency += (j / width) * variance;

            // World up is converted into the block's local axes with z negated, then added as a
            // world-space offset.
            Vector3 liftDir = gTrans.InverseTransformDirection(Vector3.up);
            liftDir.z *= -1f;

            float liftHeight = liftHeightAmplitude + (liftHeightVariance * Mathf.Sin((Time.time + frequency) * dissonance));
            levitatePosition = levitatePosition + (liftDir * (liftHeight * preTimeAmt));
          }
          // Moves 7.5% of the remaining gap per frame instead of snapping.
          levitatePosition = Vector3.Lerp(gTrans.position, levitatePosition, lerpFactor);
          gTrans.position = levitatePosition;
          wfPos = levitatePosition;

          Transform sTrans = grid.getWaterSpoutAt(i, j);
          // gTrans is non-null only for Blocks, so this cast holds. The spout hangs one block
          // height below the block, along the spout's own down.
          wfPos = wfPos + sTrans.TransformDirection(Vector3.down) * ((Block)gridValue).getSize().y;
          WaterSpout ws = grid.getWaterSpoutScriptAt(i, j);
          ws.setPosition(wfPos);
        } else {
          Transform sTrans = grid.getWaterSpoutAt(i, j);
          wfPos = sTrans.position;
          // On cells without a block the spout sinks 5 units per second.
          wfPos = wfPos + sTrans.TransformDirection(Vector3.down) * 5f * Time.deltaTime;
          WaterSpout ws = grid.getWaterSpoutScriptAt(i, j);
          ws.setPosition(wfPos);
        }
      }
    }

    // Spout UVs are refreshed once per call, through the spout at (0, 0), after all positions are
    // set.
    grid.getWaterSpoutScriptAt(0, 0).updateUVs();
  }

  public void gridShimmer(int index, bool crate, int col, int row, ref Wellenia3DArray<IGridValue> gridArray, int cols, int rows) {
    float maxDist = (new Vector2(cols, rows)).sqrMagnitude;
    for ( int i = 0; i < cols; i++ ) {
      for ( int j = 0; j < rows; j++ ) {
        IGridValue gridValue = gridArray.getValue(i, j, 0);
        if ( gridValue != null ) {
          if ( gridValue is Block ) {
            bool matchFound = false;
            // When crate is true only crates shimmer and index is ignored.
            if ( crate && ((Block)gridValue).isCrate() ) {
              matchFound = true;
            } else if ( !crate && ((Block)gridValue).getMatchIndex() == index ) {
              matchFound = true;
            }


            if ( matchFound ) {
              // The delay grows with squared distance from (col, row): 3 columns and 4 rows away
              // gives 25, so 0.25 s. Duration runs from 0.4 s at the origin cell down to 0.3 s at
              // squared distance cols² + rows².
              float dist = (new Vector2((float)i, (float)j) - new Vector2((float)col, (float)row)).sqrMagnitude;
              float wait = 0.01f * dist;
              float dur = 0.3f + Mathf.Lerp(0.1f, 0f, dist / maxDist);
              ((Block)gridValue).shimmer(wait, dur);
            }
          }
        }
      }
    }
  }
}
