/*
 * Pools MeshStuff items; the pool's clear hook empties an item and its init hook does nothing.
 * AddMeshLODGroup takes one item per level of the group and appends that level's mesh to it.
 */
using Belvivia;
using System;
using UnityEngine;

[Serializable]
public class ListOfMeshStuff : ListOf<MeshUtility.MeshStuff> { }

[Serializable]
public class MeshStuffPool : TypedPool<MeshUtility.MeshStuff, ListOfMeshStuff>
{
    public MeshStuffPool()
        : base(true)
    {
        InitFunc = delegate (MeshUtility.MeshStuff item)
        {
            //noop
        };

        ClearFunc = delegate (MeshUtility.MeshStuff item)
        {
            item.Clear();
        };
    }

    public void AddMeshLODGroup(MeshLODGroup meshLODGroup)
    {
        for (int i = 0; i < meshLODGroup.MeshLODCount; i++)
        {
            var item = Take();
            item.Append(meshLODGroup.GetMeshLOD(i), 0);
        }
    }
}
