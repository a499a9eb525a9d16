using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// contains helper routines to assist with cell manipulation in a 3d routine
// useful for data-driven cellular episodic-games such as hexcells, etc
// ie: getWidth(), getHeight(), getDepth(), setValue(), getValue(), iteratreGrid(), init()
public class Wellenia3DArray<T> {
  /// <summary>
  /// Holds one list of depth entries per (x, y) column, indexed x + y * width. With width 4, cell
  /// (2, 3) maps to 14.
  /// </summary>
  private List<T>[] array3D;
  private int width = -1;
  private int height = -1;
  private int depth = -1;

	/// <summary>
	/// Storage is rebuilt only when some dimension grows. Otherwise the existing lists are reused
	/// and every cell within the new bounds is reset to nullValue. Nothing may be read before the
	/// first init.
	/// </summary>
	public void init(int x, int y, int z, T nullValue) {
		bool resized = true;
		if ( x <= width && y <= height && z <= depth ) {
			resized = false;
		}

		width = x;
		height = y;
		depth = z;
		if ( resized ) {
			array3D = new List<T>[x * y];
	    for ( int i = 0; i < getWidth(); i++ ) {
	      for ( int j = 0; j < getHeight(); j++ ) {
					array3D[twoToOneDimensional(i, j)] = new List<T>();
	        for ( int k = 0; k < z; k++ ) {
	          array3D[twoToOneDimensional(i, j)].Add(nullValue);
	        }
	      }
	    }
		} else {
			for ( int i = 0; i < getWidth(); i++ ) {
	      for ( int j = 0; j < getHeight(); j++ ) {
	        for ( int k = 0; k < getDepth(); k++ ) {
	         	setValue(i, j, k, nullValue);
	        }
	      }
	    }
		}
	}

	public Wellenia3DArray() { }

	public T getValue(int x, int y, int z) {
    return array3D[twoToOneDimensional(x, y)][z];
  }

	public void setValue(int x, int y, int z, T val) {
    array3D[twoToOneDimensional(x, y)][z] = val;
  }

	// iterates over a grid in the order bottom up, left to right
	// convert to in 2D World world x = column, y = depth
	public System.Collections.IEnumerable iteratreGrid() {
		// Yields z fastest, then y, then x.
		for ( int x = 0; x < getWidth(); x++ ) {
			for ( int y = 0; y < getHeight(); y++ ) {
				for ( int z = 0; z < getDepth(); z++ ) {
					yield return array3D[twoToOneDimensional(x, y)][z];
				}
			}
		}
	}

	private int twoToOneDimensional(int x, int y) {
    return x + (y * getWidth());
  }

	public int getWidth() { return width; }
	public int getHeight() { return height; }
	public int getDepth() { return depth; }
}
