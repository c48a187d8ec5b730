using Blobcreate.ProjectileToolkit;
using DG.Tweening;
using DG.Tweening.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers mostly without state; several are extension methods, and the random helpers draw from
/// the shared UnityEngine.Random.
/// </summary>
public static class PPRHD_static_tools
{

	#region VECTORS
	private const float DEFAULT_LINE_THICKNESS = 7f;
	/// <summary>
	/// Compares transform positions. With normalized set and both objects at the same spot, the
	/// result is the zero vector.
	/// </summary>
	public static Vector3 DirectionTo(this Component from, Component to, bool normalized = true)
	{
		return GetDirectionAtoB(from.transform.position, to.transform.position, normalized);
	}

	public static Vector3 GetDirectionAtoB(this Vector3 a, Vector3 b, bool normalized = true, bool randomizeXZ = false)
	{
		Vector3 result = b - a;
		if (normalized) { result = result.normalized; }
		// randomizeXZ scales each horizontal part by a random factor from -1 to 1; the vertical part stays.
		if (randomizeXZ) { result.x *= UnityEngine.Random.Range(-1f, 1f); result.z *= UnityEngine.Random.Range(-1f, 1f); }
		return result;
	}
	#endregion







	#region CASTING

	/// <summary>
	/// Only rays that hit are returned, so the list can be empty or shorter than the ray count.
	/// raysAmount is a target, not an exact count: 16 yields 20 rays from the sphere lattice.
	/// </summary>
	public static List<RaycastHit> StarCast(Vector3 position, float distanceOfRays, LayerMask layerMask, int raysAmount = 16)
	{

		Vector3[] directions = GetPointsOnSphere2(raysAmount);
		List<RaycastHit> hits = new List<RaycastHit>();

		foreach (var dir in directions)
		{
			Ray testRay = new Ray();
			testRay.origin = position;
			// Lattice points are unit vectors about the origin, so this is that point used as a
			// direction.
			testRay.direction = GetDirectionAtoB(position, dir + position);

			if (Physics.Raycast(testRay, out RaycastHit hit, distanceOfRays, layerMask))
			{
				hits.Add(hit);
			}

		}

		return hits;

	}

	/// <summary>
	/// Always returns six entries in the order down, up, left, right, forward, back, added whether
	/// or not each ray hit. Check each entry's collider before use.
	/// </summary>
	public static List<RaycastHit> CrossCast(Vector3 position, float distanceOfRays, LayerMask layerMask)
	{
		List<RaycastHit> hits = new List<RaycastHit>();

		RaycastHit down = EasyRaycastVisualizer3D.Raycast(position, Vector3.down, distanceOfRays, layerMask, QueryTriggerInteraction.UseGlobal, true);
		hits.Add(down);

		RaycastHit up = EasyRaycastVisualizer3D.Raycast(position, Vector3.up, distanceOfRays, layerMask, QueryTriggerInteraction.UseGlobal, true);
		hits.Add(up);

		RaycastHit left = EasyRaycastVisualizer3D.Raycast(position, Vector3.left, distanceOfRays, layerMask, QueryTriggerInteraction.UseGlobal, true);
		hits.Add(left);

		RaycastHit right = EasyRaycastVisualizer3D.Raycast(position, Vector3.right, distanceOfRays, layerMask, QueryTriggerInteraction.UseGlobal, true);
		hits.Add(right);

		RaycastHit forward = EasyRaycastVisualizer3D.Raycast(position, Vector3.forward, distanceOfRays, layerMask, QueryTriggerInteraction.UseGlobal, true);
		hits.Add(forward);

		RaycastHit backward = EasyRaycastVisualizer3D.Raycast(position, Vector3.back, distanceOfRays, layerMask, QueryTriggerInteraction.UseGlobal, true);
		hits.Add(backward);

		return hits;
	}

	#endregion






	#region GEOMETRY
	/// <summary>
	/// Builds latitude rings between two poles, and both poles are always included. For nPoints 16,
	/// evenlats is (int)(√3.2+0.5) = 2, which gives rings of 5, 8 and 5 points plus the poles, 20
	/// in all. nPoints 0 or 1 gives evenlats 0 and only the two poles.
	/// </summary>
	static private Vector3[] GetPointsOnSphere2(int nPoints)
	{
		int evenlats = (int)(Mathf.Sqrt(nPoints / 5f) + 0.5f);
		List<Vector3> pts = new List<Vector3>();
		pts.Add(new Vector3(0, -1, 0));
		float halfpi = 0.5f * Mathf.PI;
		float dpsi = halfpi / evenlats;
		// Stops short of ±evenlats because those latitudes are the poles added separately.
		for (int i = -evenlats + 1; i < evenlats; ++i)
		{
			float psi = i * dpsi;
			// Points per ring scale with cos(psi), so spacing along a ring stays close to the
			// spacing between rings. At the equator with dpsi = π/4 that is 8 points.
			int nvert = (int)(2.0f * Mathf.PI * Mathf.Cos(psi) / dpsi);
			// Each ring starts at a longitude of half its latitude angle, so neighbouring rings
			// don't begin on the same meridian.
			float offset = psi / 2.0f;
			for (int j = 0; j < nvert; ++j)
			{
				float tht = offset + j * 2 * Mathf.PI / nvert;
				pts.Add(new Vector3(
				  Mathf.Sin(tht) * Mathf.Cos(psi),
				  Mathf.Sin(psi),
				  Mathf.Cos(tht) * Mathf.Cos(psi)));
			}
		}
		pts.Add(new Vector3(0, 1, 0));

		return pts.ToArray();
	}

	/// <summary>
	/// Points lie on z = 0 whatever center.z is. For 3×3 with spacing 0.2, the offsets are −0.2, 0
	/// and 0.2 on each axis.
	/// </summary>
	public static List<Vector3> GenerateGridPositions(Vector3 center, int numRows = 3, int numCols = 3, float spacing = 0.2f, bool randomize = true)
	{
		List<Vector3> positions = new List<Vector3>();
		Vector3 startPosition = center - new Vector3((numCols - 1) * spacing / 2f, (numRows - 1) * spacing / 2f, 0);
		for (int row = 0; row < numRows; row++)
		{
			for (int col = 0; col < numCols; col++)
			{
				float x = startPosition.x + col * spacing;
				float y = startPosition.y + row * spacing;
				Vector3 pos = new Vector3(x, y, 0);
				if (randomize)
				{
					// Jitter stays within half the spacing on each axis, so neighbours can meet
					// but never swap order.
					float randomX = UnityEngine.Random.Range(-spacing / 2f, spacing / 2f);
					float randomY = UnityEngine.Random.Range(-spacing / 2f, spacing / 2f);
					pos += new Vector3(randomX, randomY, 0);
				}
				positions.Add(pos);
			}
		}
		return positions;
	}

	/// <summary>
	/// radius is the full cone angle in degrees around +Z, and the half-angle is radius/2. For 90
	/// the cosine lower bound is cos 45° ≈ 0.707. Drawing the cosine uniformly spreads points
	/// evenly over the cap.
	/// </summary>
	public static Vector3 RandomInCone(float radius)
	{
		float cosadjacent = UnityEngine.Random.Range(Mathf.Cos(radius * Mathf.PI / 360), 1);

		float phi = UnityEngine.Random.Range(0f, Mathf.PI * 2);

		return new Vector3(
			Mathf.Sqrt(1 - cosadjacent * cosadjacent) * Mathf.Cos(phi),
			Mathf.Sqrt(1 - cosadjacent * cosadjacent) * Mathf.Sin(phi),
			cosadjacent);
	}

	/// <summary>
	/// The world-space launch velocity replaces the velocity.
	/// </summary>
	public static void ThrowObject_old(Transform starting_transform, Vector3 position_destination, Rigidbody rb_obj_to_throw, float launchAngle)
	{

		Vector3 currentPosition = rb_obj_to_throw.transform.position;
		Vector3 parabolicDirection = PPRHD_static_tools.CalculateParabolicTrajectory(starting_transform.position, currentPosition, launchAngle);
		Vector3 nextPosition = position_destination;
		parabolicDirection = PPRHD_static_tools.CalculateParabolicTrajectory(starting_transform.position, nextPosition, launchAngle);
		rb_obj_to_throw.linearVelocity = parabolicDirection;
	}

	public static void ThrowRigidbody(Vector3 startPosition, Vector3 targetPosition, Rigidbody rigidbodyToThrow, float launchAngle)
	{
		// Calcular la dirección y la velocidad necesarias para alcanzar el objetivo
		Vector3 velocity = PPRHD_static_tools.CalculateParabolicTrajectory(startPosition, targetPosition, launchAngle);

		// Aplicar la velocidad al Rigidbody
		rigidbodyToThrow.linearVelocity = velocity;
	}

	public static void ThrowRigidbodyTime(Vector3 startPosition, Vector3 targetPosition, Rigidbody rigidbodyToThrow, float time)
	{
		// Calcular la dirección y la velocidad necesarias para alcanzar el objetivo
		Vector3 velocity = Blobcreate.ProjectileToolkit.Projectile.VelocityByTime(startPosition, targetPosition, time);

		// Aplicar la velocidad al Rigidbody
		rigidbodyToThrow.linearVelocity = velocity;
	}

	/// <summary>
	/// Returns a launch velocity for an angle in degrees, using the level-ground range relation. At
	/// 45° over 10 m with g = 9.81, the speed is √98.1 ≈ 9.9, about 7.0 horizontal and 7.0
	/// vertical.
	/// </summary>
	public static Vector3 CalculateParabolicTrajectory(Vector3 startPosition, Vector3 targetPosition, float launchAngle)
	{
		// Convertir el ángulo de lanzamiento a radianes
		float launchAngleRad = launchAngle * Mathf.Deg2Rad;

		// Calcular la dirección al objetivo (X,Z)
		Vector3 toTarget = targetPosition - startPosition;
		// The height difference is dropped, so only horizontal distance feeds the speed.
		Vector3 toTargetXZ = new Vector3(toTarget.x, 0, toTarget.z);

		// Calcular componentes de velocidad
		float vz = toTargetXZ.magnitude;
		// Only the magnitude of gravity is used, and the vertical component is always taken along
		// +Y.
		float g = Physics.gravity.magnitude;
		float angle = 2 * launchAngleRad;
		float vy;

		// sin(2θ) is zero at 0° and 90°, which gives an infinite speed. It is negative above 90°,
		// which gives NaN.
		vy = Mathf.Sqrt(vz * g / Mathf.Sin(angle));

		// Here v is the vertical component and vxz the horizontal one.
		float v = vy * Mathf.Sin(launchAngleRad);
		float vxz = vy * Mathf.Cos(launchAngleRad);

		// Ajustar la dirección XZ proporcionalmente al ángulo de lanzamiento
		Vector3 adjustedDirection = toTargetXZ.normalized * vxz;

		// Ajustar la componente Y (velocidad vertical)
		adjustedDirection.y = v;

		return adjustedDirection;
	}


	// Función para verificar si hay colisiones en la trayectoria del proyectil
	public static bool CheckTrajectoryForCollisions(Vector3 startPosition, Vector3 targetPosition, float launchAngle, float timeStep, LayerMask collisionLayers)
	{
		// Calcular la velocidad inicial necesaria para alcanzar el objetivo
		Vector3 velocity = CalculateParabolicTrajectory(startPosition, targetPosition, launchAngle);

		// Inicializar la posición del objeto
		Vector3 position = startPosition;

		// Only the first 75% of the straight start-to-target distance is checked, measured along
		// the arc, so geometry near the target doesn't fail the test. A 20 m throw is checked for
		// 15 m of path.
		float maxDistance = Vector3.Distance(startPosition, targetPosition) * .75f; // Distancia máxima para el Linecast
		float traveledDistance = 0f; // Distancia recorrida acumulada

		// Exits only on a hit or once maxDistance is covered, so timeStep must be positive.
		// Position is stepped before velocity because each step already includes the half-g·t²
		// term.
		while (true)
		{
			// Calcular la nueva posición después de un paso de tiempo
			Vector3 newPosition = position + velocity * timeStep + 0.5f * Physics.gravity * timeStep * timeStep;

			// Realizar un Linecast entre la posición actual y la nueva posición
			RaycastHit hit;
			if (Physics.Linecast(position, newPosition, out hit, collisionLayers))
			{
				// Si hay una colisión, retornar false
				DebugPlus.DrawSphere(hit.point, 1f).Color(Color.red);
				return false;
			}

			// Actualizar la distancia recorrida por el Linecast
			traveledDistance += Vector3.Distance(position, newPosition);

			// Verificar si la distancia acumulada recorrida excede la distancia máxima
			if (traveledDistance >= maxDistance)
			{
				// Detener el bucle si la distancia total recorrida excede la distancia máxima
				break;
			}

			// Actualizar la posición para el próximo paso de tiempo
			position = newPosition;

			// Actualizar la velocidad considerando la gravedad
			velocity += Physics.gravity * timeStep;
		}

		// Si no hay colisiones en toda la trayectoria, retornar true
		return true;
	}


	/// <summary>
	/// Picks a point in the ring between the radii on the XZ plane, and y keeps position.y. With
	/// min 5 and max 10, 75% of draws are accepted. radius_min must stay below radius_max or the
	/// loop never ends.
	/// </summary>
	public static Vector3 GetPositionAroundPointHoriz(Vector3 position, float radius_min, float radius_max)
	{
		Vector2 randomCircle = UnityEngine.Random.insideUnitCircle * radius_max;
		while (randomCircle.magnitude < radius_min)
		{
			randomCircle = UnityEngine.Random.insideUnitCircle * radius_max;
		}
		return position + new Vector3(randomCircle.x, 0, randomCircle.y);
	}

	/// <summary>
	/// Local +X faces right: the −90° yaw maps +X onto +Z, then LookRotation turns +Z toward right.
	/// A zero up falls back to world up.
	/// </summary>
	public static Quaternion XLookRotation(Vector3 right, Vector3 up)
	{
		if (up == Vector3.zero)
		{
			up = Vector3.up;
		}
		Quaternion rot = Quaternion.Euler(new Vector3(0, -90, 0));

		return Quaternion.LookRotation(right, up) * rot;
	}
	#endregion







	#region GRADIENT

	/// <summary>
	/// Color.Lerp clamps t to [0,1].
	/// </summary>
	public static Gradient Lerp(Gradient a, Gradient b, float t)
	{
		return Lerp(a, b, t, false, false);
	}

	public static Gradient LerpNoAlpha(Gradient a, Gradient b, float t)
	{
		return Lerp(a, b, t, true, false);
	}

	public static Gradient LerpNoColor(Gradient a, Gradient b, float t)
	{
		return Lerp(a, b, t, false, true);
	}

	/// <summary>
	/// Interpola 2 gradientes
	/// </summary>
	/// <param name="a">Punto inicial</param>
	/// <param name="b">Punto final</param>
	/// <param name="t">Interpolacion</param>
	/// <param name="noAlpha">[0, 1] Interpolar sin alpha. Evita perder el alpha</param>
	/// <returns>Gradiente resultante de la interpolacion</returns>
	static private Gradient Lerp(Gradient a, Gradient b, float t, bool noAlpha, bool noColor)
	{
		// Crear una lista para almacenar todos los tiempos únicos de los keys
		List<float> times = new List<float>();

		if (!noColor)
		{
			// Agregar los tiempos de los keys de los gradientes a la lista
			foreach (var colorKeyA in a.colorKeys)
			{
				float time = colorKeyA.time;
				// Duplicates are found by exact float equality, so near-equal times become
				// separate keys.
				if (!times.Contains(time))
					times.Add(time);
			}
			foreach (var colorKeyB in b.colorKeys)
			{
				float time = colorKeyB.time;
				if (!times.Contains(time))
					times.Add(time);
			}
		}

		if (!noAlpha)
		{
			// Agregar los tiempos de los keys de los gradientes a la lista
			foreach (var alphaKeyA in a.alphaKeys)
			{
				float time = alphaKeyA.time;
				if (!times.Contains(time))
					times.Add(time);
			}
			foreach (var alphaKeyB in b.alphaKeys)
			{
				float time = alphaKeyB.time;
				if (!times.Contains(time))
					times.Add(time);
			}
		}

		// Crear arrays para almacenar los keys interpolados
		GradientColorKey[] colorKeys = new GradientColorKey[times.Count];
		GradientAlphaKey[] alphaKeys = new GradientAlphaKey[times.Count];

		// Iterar sobre la lista de tiempos y evaluar los gradientes en ellos
		for (int i = 0; i < times.Count; i++)
		{
			float time = times[i];

			// Evaluar los colores de los gradientes a
			Color colA = a.Evaluate(time);

			// Evaluar los colores de los gradientes b
			Color colB = b.Evaluate(time);

			// Interpolar entre los colores obtenidos
			Color colLerp = Color.Lerp(colA, colB, t);

			// Crear los keys interpolados
			colorKeys[i] = new GradientColorKey(colLerp, time);
			// Alpha keys share the colour keys' times and come from the same blended colour.
			alphaKeys[i] = new GradientAlphaKey(colLerp.a, time);
		}

		// Crear el gradiente resultante y establecer los keys
		Gradient result = new Gradient();
		result.SetKeys(colorKeys, alphaKeys);

		return result;
	}
	#endregion







	#region STRING FORMATTERS

	/// <summary>
	/// Truncates toward zero. 3725.5 gives 1 h, 2 min, 5 s and 500 ms:
	/// "01:02:05:&lt;size=40%&gt;500". "00" pads to at least two digits, so 5 ms shows as "05" and
	/// 500 ms as "500".
	/// </summary>
	public static string FormatTime(float time, bool noSize = false, bool noMilliseconds = false)
	{
		int intTime = (int)time;
		int hours = intTime / 3600;
		int minutes = (intTime % 3600) / 60;
		int seconds = intTime % 60;

		// Si no se deben mostrar los milisegundos
		if (noMilliseconds)
		{
			// Verificar si el tiempo es mayor o igual a una hora
			if (hours > 0)
				return string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
			else
				return string.Format("{0:00}:{1:00}", minutes, seconds);
		}


		// Calcular los milisegundos
		int milliseconds = (int)((time - intTime) * 1000);

		// Verificar si el tiempo es mayor o igual a una hora
		if (hours > 0)
		{
			// Si no se debe aplicar tamaño a los milisegundos, mostrar solo horas, minutos, segundos y milisegundos
			if (noSize)
				return string.Format("{0:00}:{1:00}:{2:00}:{3:00}", hours, minutes, seconds, milliseconds);
			// Si se debe aplicar tamaño a los milisegundos, mostrar horas, minutos, segundos y milisegundos con tamaño reducido
			else
				return string.Format("{0:00}:{1:00}:{2:00}:<size=40%>{3:00}", hours, minutes, seconds, milliseconds);
		}
		else
		{
			// Si no se debe aplicar tamaño a los milisegundos, mostrar solo minutos, segundos y milisegundos
			if (noSize)
				return string.Format("{0:00}:{1:00}:{2:00}", minutes, seconds, milliseconds);
			// Si se debe aplicar tamaño a los milisegundos, mostrar minutos, segundos y milisegundos con tamaño reducido
			else
				return string.Format("{0:00}:{1:00}:<size=40%>{2:00}", minutes, seconds, milliseconds);
		}
	}
	#endregion







	#region GIZMOS

	public static void DrawDirectionArrow(this Transform transform,
		bool addVectorUp = false,
		Color color = default,
		float thickness = 1,
		float length = 1.25f)
	{
		Vector3 start = transform.position;

		if (addVectorUp)
		{
			start += Vector3.up;
		}

		Vector3 end = start + transform.forward * length;
		DrawDirectionArrow(start, end, color, thickness);
	}

	/// <summary>
	/// Barbs are 0.2 long and 45° back from the tip in the horizontal plane. A vertical arrow makes
	/// right zero, so both barbs lie along the shaft.
	/// </summary>
	public static void DrawDirectionArrow(this Vector3 start, Vector3 end, Color color = default, float thickness = 1)
	{
		Vector3 direction = (end - start).normalized;
		Vector3 right = Vector3.Cross(direction, Vector3.up).normalized;
		DrawGizmoLine(start, end, color, thickness);

		DrawGizmoLine(end, end + (right + (direction * -1)).normalized * 0.2f, color, thickness);
		DrawGizmoLine(end, end + (-right + (direction * -1)).normalized * 0.2f, color, thickness);
	}

	public static void DrawGizmoLine(this Vector3 start, Vector3 end, Color color = default,
		float thickness = 1)
	{
		Color previousColor = Gizmos.color;
		if (color == default)
		{
			color = Color.red;
		}
		Gizmos.color = color;
		Gizmos.color = previousColor;
	}
	#endregion









	#region TAGS

	/// <summary>
	/// Both tags must exist in the project's tag list, because Unity rejects unknown tags on
	/// assignment.
	/// </summary>
	public static void ReplaceTagRecursively(this Transform parent, string oldTag, string newTag)
	{
		// Check if the current parent has the old tag
		if (parent.CompareTag(oldTag))
		{
			// Replace the tag if matched
			parent.tag = newTag;
		}

		// Recursively call this function for each child transform
		foreach (Transform child in parent)
		{
			if (child.gameObject.CompareTag(oldTag))
			{
				child.gameObject.tag = newTag;
			}

			ReplaceTagRecursively(child, oldTag, newTag);
		}
	}
	#endregion








	#region TRANSFORM HELPERS
	/// <summary>
	/// Calculates the size and center of an object based on the bounds of its renderers.
	/// </summary>
	/// <param name="objectToCheck">The GameObject to check.</param>
	/// <param name="objectCenter">Output parameter that receives the center of the object.</param>
	/// <returns>The size of the object.</returns>
	public static Vector3 ObjectSize(this GameObject objectToCheck, out Vector3 objectCenter)
	{
		// Save the current rotation of the object
		Quaternion objectRotation = objectToCheck.transform.rotation;

		// Set the rotation to identity to ensure axis-aligned bounds
		objectToCheck.transform.rotation = Quaternion.identity;

		// Initialize the bounds with the bounds of the current object's renderer
		Renderer objectRenderer = objectToCheck.GetComponent<Renderer>();
		// Starts as a zero-size box at the origin. When the root has no renderer, the first
		// qualifying child replaces it, so the origin isn't pulled in. With no renderers, size and
		// centre are both zero.
		Bounds bounds = new Bounds();

		if (objectRenderer != null)
		{
			bounds = objectRenderer.bounds;
		}

		// Iterate over all child renderers to encapsulate their bounds
		foreach (Transform child in objectToCheck.transform)
		{
			// Only direct children are visited. A child bound that arrives while the box is still
			// zero-size replaces it instead of merging.
			Renderer childRenderer = child.GetComponent<Renderer>();
			if (childRenderer != null && !(childRenderer is ParticleSystemRenderer))
			{
				// Check if the bounds have already been initialized
				if (bounds.size == Vector3.zero)
				{
					// Initialize the bounds with the bounds of the first child renderer encountered
					bounds = childRenderer.bounds;
				}
				else
				{
					// Encapsulate the child's bounds within the overall bounds
					bounds.Encapsulate(childRenderer.bounds);
				}
			}
		}

		// Calculate the size of the overall bounds
		Vector3 rendererSize = bounds.size;

		// Calculate the center of the overall bounds
		objectCenter = bounds.center;

		// Restore the original rotation of the object
		objectToCheck.transform.rotation = objectRotation;

		// Return the renderer bounds size
		return rendererSize;
	}





	/// <summary>
	/// Snaps an XZ direction to the nearest multiple of angleStep, measured from +X toward +Z. With
	/// step 45, a direction at 30° becomes 45°, (0.707, 0, 0.707).
	/// </summary>
	public static Vector3 RoundDirection(Vector3 direction, float angleStep = 45f)
	{
		// Normalizar la dirección para obtener la dirección en el plano XZ
		direction.y = 0f;
		// A vertical or zero input normalizes to zero. Atan2(0,0) is 0, so the result is then +X.
		direction.Normalize();

		// Calcular el ángulo de la dirección
		float angle = Mathf.Atan2(direction.z, direction.x) * Mathf.Rad2Deg;

		// Restar 360 grados si el ángulo está por encima de 180
		if (angle > 180f)
			angle -= 360f;
		else if (angle < -180f)
			angle += 360f;

		// Redondear el ángulo al múltiplo más cercano de angleStep
		float roundedAngle = Mathf.Round(angle / angleStep) * angleStep;

		// Ajustar el ángulo redondeado si es inferior a 0
		if (roundedAngle < 0f)
			roundedAngle += 360f;

		// Convertir el ángulo redondeado de nuevo a una dirección en el plano XZ
		float radians = roundedAngle * Mathf.Deg2Rad;
		Vector3 roundedDirection = new Vector3(Mathf.Cos(radians), 0f, Mathf.Sin(radians));

		// Normalizar la dirección resultante
		roundedDirection.Normalize();

		return roundedDirection;
	}
	#endregion





	#region CHILD FINDER
	/// <summary>
	/// Depth-first search with exact, case-sensitive names. The first match in child order wins,
	/// the parent itself isn't compared, and null means no match.
	/// </summary>
	public static Transform FindChildRecursively(Transform parent, string childName)
	{
		foreach (Transform child in parent)
		{
			if (child.name == childName)
			{
				return child;
			}

			Transform found = FindChildRecursively(child, childName);
			if (found != null)
			{
				return found;
			}
		}

		return null;
	}
	#endregion






	#region SUPERBRAIN_CODE




	/// <summary>
	/// Predicts the future position of the player based on their current position, velocity, and acceleration.
	/// </summary>
	public static Vector3 PredictPlayerPositionParabolic(Vector3 startPosition, float a)
	{
		PPRHD_player_locomotion_rb playerController = PPRHD_player_locomotion_rb.Instance;

		// Calcular la velocidad parabólica necesaria
		Vector3 toPlayer = playerController.transform.position - startPosition;
		// Flight time is the full 3D distance over the horizontal launch speed, so a player
		// straight above or below divides by zero.
		Vector3 parabolicVelocity = Blobcreate.ProjectileToolkit.Projectile.VelocityByA(startPosition, playerController.transform.position, a);

		// Tiempo estimado para alcanzar al jugador
		float adjustedTime = toPlayer.magnitude / new Vector3(parabolicVelocity.x, 0f, parabolicVelocity.z).magnitude; // Solo en el plano XZ

		// Predicción de la posición del jugador
		Vector3 playerVelocity = playerController.rb.linearVelocity;
		// This is a linear lead. At 20 m and 10 m/s horizontal, t = 2, so a player moving at 3 m/s
		// is placed 6 m further along.
		Vector3 predictedPosition = playerController.transform.position + playerVelocity * adjustedTime;

		// Ajustar la trayectoria parabólica
		float verticalOffset = parabolicVelocity.y * adjustedTime + 0.5f * Physics.gravity.y * adjustedTime * adjustedTime;
		// Adds the projectile's own height change at t, for example vy·2 − 19.62 when t = 2.
		predictedPosition.y += verticalOffset;

		return predictedPosition;
	}

	/// <summary>
	/// Finds a random position within a specified radius around a center point, ensuring it's not too close.
	/// </summary>
	public static Vector3 FindRandomPositionInRadius(Vector3 center, float minRadius, float maxRadius)
	{
		// Samples the whole sphere, y included. Points inside minRadius are pushed onto that shell
		// rather than redrawn; with min 4 and max 10, about 6.4% of results land exactly on it.
		Vector3 randomPosition = UnityEngine.Random.insideUnitSphere * maxRadius;
		randomPosition += center;

		if (Vector3.Distance(center, randomPosition) < minRadius)
		{
			randomPosition = ((randomPosition - center).normalized * minRadius) + center;
		}

		return randomPosition;
	}

	/// <summary>
	/// Returns a list of radial directions based on the number of directions specified.
	/// </summary>
	public static List<Vector3> GetRadialDirections(int numberOfDirections)
	{
		// Evenly spaced from +X toward +Z: 4 gives +X, +Z, −X, −Z. An input of 0 gives an empty
		// list.
		List<Vector3> directions = new List<Vector3>();

		for (int i = 0; i < numberOfDirections; i++)
		{
			float angle = i * (360f / numberOfDirections); // Ángulo en grados para cada bala
			directions.Add(GetDirectionFromAngle(angle));
		}

		return directions;
	}

	/// <summary>
	/// Returns a list of radial directions based on the number of directions specified, relative to a starting rotation.
	/// </summary>
	public static List<Vector3> GetRadialDirections(int numberOfDirections, Quaternion startingRotation, float angle = 360f)
	{
		List<Vector3> directions = new List<Vector3>();

		// With fewer than two directions there is no spread, so only forward is returned.
		if (numberOfDirections < 2)
		{
			directions.Add(startingRotation * Vector3.forward);
			return directions;
		}

		angle = Mathf.Clamp(angle, 0f, 360f);
		// Centres the arc on local 90°, which is forward (+Z). For angle 90 and 3 directions, the
		// results are 45°, 90° and 135°.
		float startAngle = -90 + (180f - angle / 2);
		float angleBetweenDirections = angle / (numberOfDirections - 1);
		for (int i = 0; i < numberOfDirections; i++)
		{
			Vector3 localDirection = GetDirectionFromAngle((i* angleBetweenDirections) + startAngle);
			Vector3 worldDirection = startingRotation * localDirection;
			directions.Add(worldDirection);
		}

		return directions;
	}

	private static Vector3 GetDirectionFromAngle(float angle)
	{
		float angleRad = angle * Mathf.Deg2Rad;
		return new Vector3(Mathf.Cos(angleRad), 0f, Mathf.Sin(angleRad)).normalized;
	}



	/// <summary>
	/// Comprueba si un GameObject está en una layermask
	/// </summary>
	public static bool IsInLayerMask(GameObject go, LayerMask mask)
	{
		int layer = go.layer;
		// A GameObject sits on one layer, so testing its bit in the mask is enough.
		return (mask.value & (1 << layer)) > 0;
	}
	#endregion


}
