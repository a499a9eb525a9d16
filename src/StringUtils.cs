using UnityEngine;
using System;

public class StringUtils {
	public StringUtils () {

	}

    public static string formatVector3( Vector3 vector )
    {

			
        return String.Format("{0}, {1}, {2}", vector.x, vector.y, vector.z );
    }

public static Vector3 stringToVector3( string s ) { 

    // assumes the string is of format X, Y, Z

    Vector3 v = new Vector3( 0, 0, 0 ); // initializer need not be 0, can set to whatever

    // Parsing uses the current culture, like formatVector3. Fewer than three comma-separated parts
    // throws, and extra parts are ignored.
    string[] axes = s.Split(new[] { ',' } );

    for( int i = 0; i < 3; i++ ) {

        axes[i] = axes[i].TrimStart(' ');

        axes[i] = axes[i].TrimEnd(' ');

        v[i] = float.Parse( axes[i] );
    }

    return v;
}

}
