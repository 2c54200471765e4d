/*
 * Traces outlines of regions at or above a threshold in a row-major grid and returns them as
 * cell-coordinate polylines. After the border is zeroed, a row scan starts a Moore-neighbour walk
 * at each untraced cell that reaches Trigger. Every walk appends to one shared vertex list, and
 * the offsets where each walk starts are returned separately.
 */
using System.Collections;
using UnityEngine;

namespace ElreRex
{
	public class Tracing
	{
		public static void FillBoarder(float[] Data, int SizeX, int SizeY, float Value)
		{
			for(int j = 0; j < SizeY; j++)
			{
				Data[j*SizeX] = Value;
				Data[j*SizeX+SizeX-1] = Value;
			}
			for(int i = 0; i < SizeX; i++)
			{
				Data[i] = Value;
				Data[i + SizeX*(SizeY-1)] = Value;
			}

		}

		public static void MooreNeighbour(float[] Data, int SizeX, int SizeY, float Trigger, out int[] StartIndices, out Vector2[] Vertices)
		{
			if(Data.Length != SizeX*SizeY)
			{
				StartIndices = null;
				Vertices = null;

				System.Console.WriteLine("Tracing::MooreNeighbour: Error! Wrong Size!");
				return;
			}

			ArrayList P_startIndices = new ArrayList();
			ArrayList P_vertices = new ArrayList();

			bool Passed = false;
			int index = 0;

			// Zeroing changes the caller's array; with a positive Trigger it also keeps walked
			// cells off the edge, so their neighbour offsets stay in range.
			FillBoarder(Data,SizeX,SizeY,0);

			bool[] visited = new bool[SizeY*SizeX];

			for(int j = 0; j < SizeY; j++)
			{
				for(int i = 0; i < SizeX; i++)
				{
					index = i + j*SizeX;

					// Passed is set by a visited cell and cleared by a cell below Trigger; only a
					// cell reaching Trigger with Passed clear starts a contour.
					if(visited[index] && !Passed)
					{
						Passed = true;
						continue;
					}

					if(Data[index] < Trigger && Passed == false)
						continue;

					if(Data[index] < Trigger && Passed != false)
					{
						Passed = false;
						continue;
					}

					if(Data[index] >= Trigger && Passed == false)
					{
						// Add List Entry
						P_startIndices.Add(P_vertices.Count);
						P_vertices.Add(new Vector2(i,j));

						visited[index] = true;

						int dir = 1;
						int StartIndex = index;
						int overlaps = 0;
						int directionCount = 0;

						int[,] NeighbourConnections = {
	                                        {-1, 7}, {0, 7}, { 0, 1},
	                                        {0, 1}, { 1, 3}, { 0, 3},
	                                        {0, 5}, { 0, 5}
                                       };

						// Row d-1 holds direction d, with offsets -1, -1-SizeX, -SizeX, 1-SizeX,
						// 1, 1+SizeX, SizeX, -1+SizeX going round the cell. The second column is
						// the direction to try first after a step.
						NeighbourConnections[1,0] = -1-SizeX;
						NeighbourConnections[2,0] = 0-SizeX;
						NeighbourConnections[3,0] = 1-SizeX;
						NeighbourConnections[5,0] = 1+SizeX;
						NeighbourConnections[6,0] = 0+SizeX;
						NeighbourConnections[7,0] = -1+SizeX;

						int NextIndex;
						while(true)
						{
							NextIndex = index + NeighbourConnections[dir-1,0];
							int newDir = NeighbourConnections[dir-1,1];

							if(Data[NextIndex] >= Trigger)
							{
								if(NextIndex == StartIndex)
								{
									overlaps++;

									// A walk ends on re-entering the start with direction 1 or on
									// the third re-entry; an isolated cell ends it after more than
									// eight failed turns.
									if(newDir == 1 || overlaps >= 3)
									{
										Passed = true;
										break;
									}
								}

								dir = newDir;
								index = NextIndex;
								directionCount = 0;
								visited[NextIndex] = true;
								P_vertices.Add(new Vector2(NextIndex % SizeX, NextIndex / SizeX));
							}
							else
							{
								// Turns to the next direction, wrapping 8 to 1.
								dir = 1 + dir%8;
								if(directionCount > 8)
								{
									directionCount = 0;
									break;
								}
								directionCount++;
							}
						}
					}
				}
			}
			
			StartIndices = new int[P_startIndices.Count];
			Vertices = new Vector2[P_vertices.Count];

			for(int i = 0; i < StartIndices.Length; i++)
				StartIndices[i] = (int)P_startIndices[i];

			for(int i = 0; i < Vertices.Length; i++)
				Vertices[i] = (Vector2)P_vertices[i];
		}
	}
}
