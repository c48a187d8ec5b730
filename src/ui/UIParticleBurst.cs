/*
 * Holds inspector-editable settings for one burst of UI particles: count, spawn ring, outward
 * speed, lifetime, size, spin, gravity, drag and a color range. It only carries data with default
 * values. Where the tooltips say so, the two-component fields pair a lower and an upper bound.
 */
using System;
using UnityEngine;

namespace UI
{
    [Serializable]
    public class UIParticleBurst
    {
        [Tooltip("Добавляется к скорости каждой частицы, например подброс вверх.")]
        public Vector2 BaseVelocity;
        [Tooltip("Сколько частиц за раз, у потоков не используется.")]
        public int Count = 10;
        [Tooltip("Кольцо рождения вокруг точки, мин и макс радиус.")]
        public Vector2 Radius = new Vector2(0f, 10f);
        [Tooltip("Скорость от точки наружу, мин и макс.")]
        public Vector2 Speed = new Vector2(200f, 500f);
        public Vector2 Lifetime = new Vector2(0.4f, 0.8f);
        public Vector2 Size = new Vector2(20f, 40f);
        [Tooltip("Вращение в градусах в секунду, мин и макс.")]
        public Vector2 Spin = new Vector2(-180f, 180f);
        [Tooltip("Ускорение вниз, отрицательное тянет вверх.")]
        public float Gravity = 400f;
        [Tooltip("Торможение, чем больше тем быстрее гаснет скорость.")]
        public float Drag = 2f;
        [Tooltip("Цвет каждой частицы случайный между A и B.")]
        public Color ColorA = Color.white;
        public Color ColorB = Color.white;
    }
}
